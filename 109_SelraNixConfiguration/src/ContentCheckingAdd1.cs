/*
 * Edits the general part of a content-checking rule: its name, which mail directions (inbound,
 * outbound, internal) are checked, and whether PGP mail is blocked. InitPage copies those values
 * from a ContentRuleInfo into the controls, and SavePage writes them back onto the object it is
 * given. Page_Load builds the container header and footer, hides internal checking outside
 * Exchange mode, and registers a client script that rejects an empty rule name. OnInit runs
 * InitializeComponent, which attaches Page_Load to the Load event.
 */
namespace SelraNix.Configuration
{
	 using System;
	 using System.Web.UI.WebControls;
	using System.ComponentModel;
    using System.Web.UI;
    using MailEssentials.StringsProvider;
    
    
    public class ContentCheckingAdd1 : TabPage
    {
        protected System.Web.UI.WebControls.CheckBox CHK_Inbound;
        protected System.Web.UI.WebControls.CheckBox CHK_Outbound;
        protected System.Web.UI.WebControls.CheckBox CHK_Internal;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.CheckBox BlockPGP;
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected System.Web.UI.WebControls.TextBox TXB_RuleName;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenInput2;

        private void Page_Load(object sender, System.EventArgs e)
        {
            PrefixContainer.Text= MasterClass.getTopContainerHeader(this.Page ,StringsProvider1.GetString("/ContentCheckingAdd1_ascx.Title"),"~/Img/content_checking.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

			// Outside Exchange mode the internal option is both unchecked and hidden, so it cannot
			// be switched on from this page.
			if(!MasterClass.IsMEInstalledInExchangeMode())
			{
				CHK_Internal.Checked = false;
				CHK_Internal.Visible = false;
			}

			// The script finds the textbox through its ClientID, because the id rendered in the
			// browser differs from the server-side name. It replaces the value with the result of
			// trm. If that result is empty, it shows the localized alert and returns false;
			// otherwise it returns true.
			string erroRuleName = "<script type=\"text/javascript\">\r\n"+
						"function CheckRuleName()\r\n"+
						"{\r\n"+
						"\tvar rulename = document.getElementById(\""+ TXB_RuleName.ClientID +"\");\t\r\n"+
						"\trulename.value = trm(rulename.value);\r\n"+
						"\tif (rulename.value == \"\")\r\n"+
						"\t{\r\n"+
						"\t\talert('"+ StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.RuleCannotBeEmpty")+ "');\r\n"+
						"\t\treturn false;\r\n"+
						"\t}\r\n"+
						"\telse\r\n"+
						"\t\treturn true;\r\n"+
						"}\r\n"+
						"\r\n"+
						"</script>";
			// Registration is keyed by this control's type and "cc1". A second registration with
			// the same pair on the page is ignored.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),"cc1",erroRuleName);
        }


        #region initialize
        /// <summary>
        /// obj must be a ContentRuleInfo: any other type makes the cast throw. The tabId and
        /// postback arguments are not used here.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            ContentRuleInfo Content1 = (ContentRuleInfo)obj;
            TXB_RuleName.Text = Content1.displayname;

            CHK_Inbound.Checked = Content1.checkinbound;
            CHK_Outbound.Checked = Content1.checkoutbound;
			CHK_Internal.Checked = Content1.isCheckInternal;
			BlockPGP.Checked = Content1.blockpgp;
        }
        #endregion

        #region save
        public override object SavePage(object obj)
        {
            
            // The passed object is changed in place and returned. The caller's instance therefore
            // carries the edits, and fields this page does not show keep their values.
            ContentRuleInfo Content1 = (ContentRuleInfo )obj;
            
			Content1.displayname = TXB_RuleName.Text;
            Content1.checkinbound = CHK_Inbound.Checked;
            Content1.checkoutbound = CHK_Outbound.Checked;
			Content1.isCheckInternal = CHK_Internal.Checked;
			Content1.blockpgp = BlockPGP.Checked;
			return Content1;
        }
		#endregion
	
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the Load handler is attached before
			// the Load event fires.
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
