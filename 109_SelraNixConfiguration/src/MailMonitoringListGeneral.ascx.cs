/*
 * Fills the list page's container with the shared header, using the localized mail monitoring
 * description and icon, and the matching footer.
 */
using System;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class MailMonitoringListGeneral : System.Web.UI.UserControl
    {
        protected Label PrefixContainer;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            // The provider is initialized here, before Page_Load reads its text.
            base.OnInit(e);
            this.StringsProvider1.BeginInit();
             this.StringsProvider1.EndInit();
        
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page,this.StringsProvider1.GetString("/EmailManagementCategory_aspx.lblMailMonitoringDesc") , "~/Img/mail_monitoring.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }
    }
}
