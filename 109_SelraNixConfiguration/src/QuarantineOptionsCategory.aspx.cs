/*
 * Renders a category page with a single tab that introduces the spam and malware quarantine
 * options. Page_Load wraps the content in container header and footer markup from MasterClass and
 * localizes the first tab's caption. OnInit initializes the strings provider before base.OnInit.
 */
using MailEssentials;
using MailEssentials.StringsProvider;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public class QuarantineOptionsCategory : System.Web.UI.Page
    {
		protected RadTabStrip RadTabStrip1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView PageView1;
        protected System.Web.UI.WebControls.Literal PrefixContainer;
        protected System.Web.UI.WebControls.Label page_container_label;
        protected System.Web.UI.WebControls.Label LbSpamOptions;
        protected System.Web.UI.WebControls.Label LbSpamOptionsDesc;
        protected System.Web.UI.WebControls.Label LbMalwareOptions;
        protected System.Web.UI.WebControls.Label LbMalwareOptionsDesc;
        protected System.Web.UI.WebControls.Literal SuffixContainer;
		protected MEStringsProvider StringsProvider1;
		protected void Page_Load(object sender, EventArgs e)
		{
			this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/QuarantineOptionsCategory_aspx.Title"), "~/Img/quarantine_options.gif");
			this.SuffixContainer.Text = MasterClass.getLowContainer();
			// Assumes the tab strip declares at least one tab; index 0 is the only caption
			// localized.
			this.RadTabStrip1.Tabs[0].Text = StringsProvider1.GetString("/QuarantineOptionsCategory_aspx.Tab");
        }
        protected override void OnInit(EventArgs e)
        {
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }
    }
}
