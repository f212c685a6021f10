/*
 * Shows the third-party licenses section inside the shared container header and footer, with a
 * localized title and icon.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class ThirdPartyLicenses : System.Web.UI.UserControl
    {
        protected Literal PrefixContainer;
        protected Literal lblTitle;
        protected Literal SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            // The strings provider is initialized after base.OnInit and before Page_Load, which
            // needs it for the title.
            base.OnInit(e);

            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();


        }

        protected void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/ThirdPartyLicenses_ascx.Title"), "~/Img/3rd_party.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }
    }
}
