/*
 * Backs the Users/Folders tab: InitPage lists the rule's users in ListBox1 and mirrors their
 * values into hiddenInput1, and SavePage rebuilds arInfo.userlist from that hidden field. The
 * hidden field, not the list box, is what gets saved. The exclude flag chooses between the two
 * scope radios.
 */
namespace Configuration
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using LANDETRO.Common.Web.FEViews;
	/// <summary>
	///		Summary description for AttachmentCheckingAdd3.
	/// </summary>
	public class AttachmentCheckingAdd31 : LANDETRO.Common.Web.FEViews.TabPage
	{
		protected System.Web.UI.WebControls.RadioButton RB_Only;
		protected System.Web.UI.WebControls.RadioButton RB_AllExcept;
		protected System.Web.UI.WebControls.ListBox ListBox1;
		protected System.Web.UI.WebControls.Image Image2;
		protected System.Web.UI.WebControls.Label LBL_Title;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenInput1;
		protected System.Web.UI.WebControls.Label LBL_Desc1;
	
	

		/// <summary>
		/// Emits a hidden element with id "hidden1" whose value is the server ID of hiddenInput1,
		/// registered under the key hiddenInputScript.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			string script = @"<input id=""hidden1"" type=""hidden"" value=""" + hiddenInput1.ID +@""">";
			if( !this.Page.IsClientScriptBlockRegistered("hiddenInputScript") )
			{
				this.Page.RegisterStartupScript("hiddenInputScript", script);
			}
		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			AttachmentRuleInfo arInfo = (AttachmentRuleInfo)obj;
			// exclude false checks RB_Only and true checks RB_AllExcept; SavePage maps back from
			// RB_AllExcept alone.
			if( !arInfo.exclude )
			{
				RB_Only.Checked = true;
			}
			else
			{
				RB_AllExcept.Checked = true;
			}

			for( int i = 0; i < arInfo.userlist.Count; ++i )
			{
				string itemText = "";
				string itemValue = "";
				try
				{
					// Entries shaped "Name (value)" are split at the last '(': the text "Name "
					// keeps its trailing space and the value is "value". With no '(', LastIndexOf
					// gives -1 and Substring throws, so the catch uses the whole entry for both.
					itemText = arInfo.userlist[i].ToString().Substring( 0 , arInfo.userlist[i].ToString().LastIndexOf("(") );
					itemValue = arInfo.userlist[i].ToString().Substring(arInfo.userlist[i].ToString().LastIndexOf("(")+1).TrimEnd(')');
				}
				catch(Exception)
				{
					itemText = arInfo.userlist[i].ToString();
					itemValue = arInfo.userlist[i].ToString();
				}
				ListItem users = new ListItem(itemText,itemValue);
				this.ListBox1.Items.Add(users);
				// Only the value part goes into the hidden field, so SavePage returns values
				// rather than display text.
				hiddenInput1.Value = hiddenInput1.Value + itemValue + ";";
			}
		}

		public override object SavePage(object obj)
		{
			AttachmentRuleInfo arInfo = (AttachmentRuleInfo)obj;
			arInfo.userlist.Clear();
			string samplestring = hiddenInput1.Value;
			string[] users = samplestring.Split(';');
			// Every entry needs a trailing ';', as on the General tab; the empty last piece of the
			// split is skipped.
			for( int i = 0; i < users.Length-1; ++i )
				arInfo.userlist.Add(users[i]);

			arInfo.exclude = RB_AllExcept.Checked;

			return arInfo;
		}
		
		#region Web Form Designer generated code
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
