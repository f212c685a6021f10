/*
 * Holds the users tab of a content rule editor, which chooses whether the rule covers only the
 * listed users or everyone except them. InitPage splits each stored entry into a list item and
 * copies the items into hidden fields. The browser script rebuilds those hidden fields when a user
 * is removed. SavePage rebuilds the rule's list from the pipe-separated hidden value field rather
 * than from the list box, because ASP.NET does not post back items added or removed in the
 * browser.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using Telerik.Web.UI;
    using SelraNix.ML.AST.EWSPFolders;
    using SelraNix.ML.AST.WdPFolders;
    using System.Web.Services;

	public class ContentCheckingAdd4 : TabPage
	{
		protected Label PrefixContainer;
		protected Label LBL_Desc1;
		protected RadioButton RB_Only;
		protected RadioButton RB_AllExcept; 
		protected TextBox txtResolved;
		protected TextBox txtUserOrGroup;
		protected ListBox lsbUsers;
		/// <summary>
		/// These two fields hold the item texts and values, joined by '|' in the same order as the
		/// list items. Only the value field is read back by SavePage.
		/// </summary>
		protected HiddenField hdfEmailAddressesText;
		protected HiddenField hdfEmailAddressesValue;
		protected HtmlInputButton BTNAddUser;
		protected HtmlInputButton BtnRemove;
		protected Label SuffixContainer; 
		/// <summary>
		/// Holds the item values, each followed by ';', for example "a;b;" for two items.
		/// </summary>
		protected HtmlInputHidden hiddenInput1;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			PrefixContainer.Text		= MasterClass.getTopContainerHeader(this.Page, 
				StringsProvider1.GetString("/ContentCheckingAdd4_ascx.Title"), "~/Img/users_folders.gif");
			SuffixContainer.Text		= MasterClass.getLowContainerHeader();
			// removeuser does nothing without a selection. Otherwise it removes the selected
			// option, rebuilds hiddenInput1 from the remaining options, and calls syncHiddenFields
			// with the list and both pipe fields so the next SavePage sees the removal.
			string startupScript =
				"<script type=\"text/javascript\">\r\n" +
				"function removeuser()\r\n" +
				"{\r\n" +
				"\tvar list = document.getElementById(\"" + lsbUsers.ClientID + "\");\r\n" +
				"\tif (list.selectedIndex > -1)\r\n" +
				"\t    {\r\n" +
				"\t    list.remove(list.selectedIndex);\r\n" +
				"\t    var testBox = document.getElementById(\"" + hiddenInput1.ClientID + "\");\r\n" +
				"\t    testBox.value=\"\";\r\n" +
				"\t    var i;\r\n" +
				"\t    for (i=0;i<list.options.length;i++)\r\n" +
				"\t    {\r\n" +
				"\t    \ttestBox.value=testBox.value+list.options[i].value+\";\";\r\n" +
				"\t    }\r\n" +
                "       syncHiddenFields(document.getElementById('" + lsbUsers.ClientID + "'), \r\n" +
                "           document.getElementById('" + hdfEmailAddressesText.ClientID + "'), \r\n" +
                "           document.getElementById('" + hdfEmailAddressesValue.ClientID + "')); \r\n" +
				"\t}\r\n" +
				"}\r\n" +
				"\r\n" +
				"</script>";
			// Keyed by this control's type and "cc4", so the block is registered once per page.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "cc4", startupScript);
			
		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			ContentRuleInfo ccInfo			= (ContentRuleInfo) obj;
			// Maps exclude false to RB_Only and true to RB_AllExcept. SavePage derives exclude
			// from RB_AllExcept alone.
			if (ccInfo.exclude == false)
			{
				RB_Only.Checked				= true;
			}
			else
			{
				RB_AllExcept.Checked		= true;
			}
			// Clearing first keeps a repeated InitPage call from appending duplicate items or
			// values.
			lsbUsers.Items.Clear();
			hiddenInput1.Value=""; 
			//Fill the listbox from info
			for (int i=0;i<ccInfo.userlist.Count; i++)
			{
                string itemText = "";
				string itemValue = "";

			    try
			    {
                    MasterClass.LogDebug("ccInfo: " + ccInfo.userlist[i]);
                    // For "Sales Team (sales)", the text becomes "Sales Team " with its trailing
                    // space, and the value becomes "sales".
                    itemText = ccInfo.userlist[i].ToString().Substring(0, ccInfo.userlist[i].ToString().LastIndexOf("("));
                    itemValue = ccInfo.userlist[i].ToString().Substring(ccInfo.userlist[i].ToString().LastIndexOf("(") + 1).TrimEnd(')');
                }
                catch (Exception ex)
			    {
                    // An entry without '(' makes LastIndexOf return -1, so Substring throws. The
                    // whole entry is then used as both text and value.
                    MasterClass.LogError(" Error parsing info from ContentCheckingAdd4.ascx: " + ex);
                    itemText = ccInfo.userlist[i].ToString();
                    itemValue = ccInfo.userlist[i].ToString();
                }
                MasterClass.LogDebug("itemText: " + itemText + ". itemValue: " + itemValue);
				ListItem item = new ListItem(itemText, itemValue);
				lsbUsers.Items.Add(item);
				//populate hidden value with semi-colon separated list of values
				hiddenInput1.Value			= hiddenInput1.Value + itemValue + ";";
			}

            hdfEmailAddressesText.Value = string.Empty;
            hdfEmailAddressesValue.Value = string.Empty;

            // now render any hidden fields with the list of email addresses
            for (int i = 0; i < lsbUsers.Items.Count; i++)
            {
                // Prefixes '|' to every item except the first, so items a and b give "a|b".
                if (i != 0)
                {
                    hdfEmailAddressesText.Value += @"|";
                    hdfEmailAddressesValue.Value += @"|";
                }

                hdfEmailAddressesText.Value += lsbUsers.Items[i].Text;
                hdfEmailAddressesValue.Value += lsbUsers.Items[i].Value;
            }
        }

		public override object SavePage(object obj)
		{
			ContentRuleInfo ccInfo = (ContentRuleInfo) obj;
            // The list is rebuilt from scratch, so only entries present in the hidden field
            // survive. An empty field splits into one empty piece, which is skipped, leaving the
            // list empty.
            ccInfo.userlist.Clear();
            // Get a listing of users with email addresses from the hidden value
            string[] userList = hdfEmailAddressesValue.Value.Split('|');
            foreach (string userId in userList)
            {
                if (!string.IsNullOrEmpty(userId))
                {
                    // Only the value part is stored. When the rule is reloaded, an entry without
                    // parentheses is shown by InitPage with the same string as both text and
                    // value.
                    ccInfo.userlist.Add(userId);                    
                }
            }

            ccInfo.exclude = RB_AllExcept.Checked;
			return ccInfo;
		}

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
		}

	}

}
