using MEC.Configuration.Base;
using MailEssentials.StringsProvider;
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
    public class PhishingGeneral : TabPage
    {
        protected Label PrefixContainer;
        protected Label lblDesc;
        protected Panel PN_Options;
        protected Label lblOptionsHeader;
        protected CheckBox chkCheckURI;
        protected Panel PN_EngineLicensing;
        protected Label lblEngineLicenseHeader;
        protected Label lblEngineLicenseStatus;
        protected Label lblLicenseStatus;
        protected MEStringsProvider StringsProvider1;
        protected Label SuffixContainer;

        protected void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/PhishingGeneral_ascx._ctl0:Header"), "~/Img/phishing.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }

        /// <summary>
        /// Loads configuration data and puts it into the user interface for display
        /// </summary>
        /// <param name="tabId">id of the tab</param>
        /// <param name="obj">configuration object</param>
        /// <param name="postback">value of !Ispostback, for performance</param>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            PhishingObj config = (PhishingObj)obj;
            chkCheckURI.Checked = config.IsEnabled;
            lblLicenseStatus.Text = MasterClass.ConvertLicensingStatusToString(config.LicenseStatus, StringsProvider1);
        }

        /// <summary>
        /// Method saves the configuration page into the object page
        /// </summary>
        /// <param name="obj">configuration object</param>
        /// <returns>configuration object</returns>
        public override object SavePage(object obj)
        {
            PhishingObj config = (PhishingObj)obj;
            config.IsEnabled = chkCheckURI.Checked;
            return config;
        }

        /// <summary>
        /// Overrides the On_init function
        /// </summary>
        /// <param name="e">passed argument</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
    }
}
