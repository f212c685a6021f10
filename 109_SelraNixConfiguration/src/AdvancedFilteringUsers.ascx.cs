/*
 * A tab page that edits the user list and the include/exclude mode of an AdvancedRuleInfo.
 * InitPage fills a list box and three hidden fields from the rule's entries. A registered client
 * script works on those same controls by their client IDs. SavePage rebuilds the rule's user list
 * from one hidden field only. That pipe-separated value field is what carries client-side edits
 * back to the server.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///		Summary description for AdvancedFilteringUsers.
	/// </summary>
	public class AdvancedFilteringUsers : TabPage
	{
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Literal LtInst;
		protected System.Web.UI.WebControls.RadioButton rbOnly;
		protected System.Web.UI.WebControls.RadioButton rbAllExcept;
		protected System.Web.UI.WebControls.TextBox txtResolved;
		protected System.Web.UI.WebControls.TextBox txtUserOrGroup;
		protected System.Web.UI.WebControls.ListBox lsbUsers;
		protected System.Web.UI.WebControls.HiddenField hdfEmailAddressesText;
		protected System.Web.UI.WebControls.HiddenField hdfEmailAddressesValue;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnAddUser;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenInput1;
		protected System.Web.UI.WebControls.Label SuffixContainer;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

		#region Web Form Designer generated code

		/// <summary>
		/// Raises the Init event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			((System.ComponentModel.ISupportInitialize) (this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize) (this.StringsProvider1)).EndInit();

			base.OnInit(e);
		}
		#endregion

		/// <summary>
		/// Runs on every request, postbacks included, so the header, footer and removal script are
		/// rebuilt each time.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			PrefixContainer.Text =
				MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/AdvancedFilteringUsers_ascx.Title"), "~/Img/users_folders.gif");
			SuffixContainer.Text =
				MasterClass.getLowContainerHeader();

			// The script gets the client IDs of the list box and all three hidden fields, so it
			// can keep them in step when a user is removed in the browser.
			string strScript = ScriptHelper.GetRemoveUser(lsbUsers.ClientID, hiddenInput1.ClientID, hdfEmailAddressesText.ClientID, hdfEmailAddressesValue.ClientID);

			Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "script3", strScript); 
		}

		/// <summary>
		/// The obj parameter must be an AdvancedRuleInfo, or the cast throws InvalidCastException.
		/// </summary>
		public override void InitPage(string tabId, object obj, bool postback)
		{
			AdvancedRuleInfo ar = (AdvancedRuleInfo)obj;
			// isExclude false selects "only"; true selects "all except", the same mapping SavePage
			// reads back.
			if(ar.isExclude == false) 
			{
				this.rbOnly.Checked = true;
			}
			else
			{
				this.rbAllExcept.Checked = true;
			}

			// Clearing first keeps a repeated InitPage call from doubling the entries.
			lsbUsers.Items.Clear();
			hiddenInput1.Value = "";
			for(int i=0; i<ar.userList.Count; i++)
			{
				string name = "";
				string addr = "";
				try
				{
					name = ar.userList[i].ToString().Substring(0, ar.userList[i].ToString().LastIndexOf("("));
					addr = ar.userList[i].ToString().Substring(ar.userList[i].ToString().LastIndexOf("(")+1).TrimEnd(')');
				}
				catch
				{
					name = ar.userList[i].ToString();
					addr = ar.userList[i].ToString();
				}
				ListItem item = new ListItem(name, addr);
				lsbUsers.Items.Add(item);
				hiddenInput1.Value = hiddenInput1.Value + addr + ";";
			}

			hdfEmailAddressesText.Value = string.Empty;
			hdfEmailAddressesValue.Value = string.Empty;
			// Joins the item texts and the item values with "|" and no trailing separator. Two
			// items A and B give "A|B", and an empty list gives "".
			for (int i=0; i<lsbUsers.Items.Count; i++)
			{
				if (i != 0)
				{
				    hdfEmailAddressesText.Value += "|";
					hdfEmailAddressesValue.Value += "|";
				}

				hdfEmailAddressesText.Value += lsbUsers.Items[i].Text;
				hdfEmailAddressesValue.Value += lsbUsers.Items[i].Value;
			}
		}

		/// <summary>
		/// Only the address field is read back, so the user list ends up holding bare addresses and
		/// not the "name (address)" form. Empty segments are skipped, so an empty field yields an
		/// empty list.
		/// </summary>
		public override object SavePage(object obj)  
		{			
			AdvancedRuleInfo ar = (AdvancedRuleInfo)obj;
			ar.userList.Clear();

			string[]value = hdfEmailAddressesValue.Value.Split('|');
			foreach (string ea in value) 
			{
				if (!string.IsNullOrEmpty(ea)) 
				{
					ar.userList.Add(ea);
				}
			}			
			ar.isExclude = this.rbAllExcept.Checked;

			return ar;
		}
	}
}
