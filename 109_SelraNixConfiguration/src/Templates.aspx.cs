/*
 * Sets up the templates page. OnInit runs the strings provider's BeginInit/EndInit pair, and each
 * load sets the caption of the templateHeading tab from the provider.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.Services;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class Templates : System.Web.UI.Page
    {
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView Pageview3;
        protected TemplatesControl pv3;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The markup must contain a tab with the value templateHeading; otherwise
            // FindTabByValue finds no tab and setting Text throws.
            RadTabStrip1.Tabs.FindTabByValue("templateHeading").Text = this.StringsProvider1.GetString("/Templates.aspx.templateHeading");
        }
    }
}
