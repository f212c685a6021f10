/*
 * Builds the Outlook plugin synchronisation panel and applies the same license, anti-spam and
 * Active Directory gating as the button settings panel. Only two checkboxes depend on the result:
 * sending Outlook contacts to the personal whitelist, and sending Outlook junk settings. The panel
 * is framed with a localized header and footer on every load, and its checked values are not
 * touched.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class OutlookPluginSync : System.Web.UI.UserControl
    {
        protected Label PrefixContainer;
        protected Label lblSyncTitle;
        protected CheckBox chkIsOutlookJunkSettingToME;
        protected CheckBox chkIsOutlookContactsToMEPWL;
        protected Label lblOtherSettingsTitle;
        protected CheckBox chkOverrideOutlookJunk;
        protected Label lblJunkOverrideDesc;
        protected CheckBox chkHideUserConsole;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
            base.OnInit(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The localized sync title and the sync icon form the header, and SuffixContainer
            // supplies the closing markup.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/OutlookPluginSync_ascx.Header"), "~/Img/outlook_sync_settings.gif");
            
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            //setting up values
            var whiteObj = MasterClass.GetRemotingHelperInstance().GetWhiteListInfo();
            var blockObj = MasterClass.GetRemotingHelperInstance().GetBlocklistInfo();
            var userObj = MasterClass.GetRemotingHelperInstance().GetUserManagementObject();
            var bayesianObj = MasterClass.GetRemotingHelperInstance().GetBayesianInfo();

            var isPersonalWhitelistEnabled = whiteObj.IsPersonalizedWhitelistEnabled;
            var isPersonalBlocklistEnabled = blockObj.IsPersonalizedBlocklistEnabled;
            var isActiveDirectory = userObj.UsingActiveDirectory;
            var bayesianEnabled = bayesianObj.IsEnabled;
            bool isAntiSpamEnabled = IsAntiSpamEnabled();


            bool isAntiSpamLicensed = IsASLicensed();

            // If anti-spam is unlicensed or switched off, both personal lists count as off, which
            // disables both sync checkboxes further down.
            if (!isAntiSpamLicensed || !isAntiSpamEnabled)
            {
                isPersonalWhitelistEnabled = false;
                isPersonalBlocklistEnabled = false;
            }

            // Without Active Directory, personal lists count as off even when they are configured
            // on.
            if (isActiveDirectory == false)
            {
                isPersonalWhitelistEnabled = false;
                isPersonalBlocklistEnabled = false;
            }

            // Contacts can only feed the personal whitelist, so this checkbox depends on the
            // whitelist flag alone.
            if (isPersonalWhitelistEnabled == false)
            {
                chkIsOutlookContactsToMEPWL.Enabled = false;
            }

            // Junk-setting sync stays available while either list is on. For example, with the
            // whitelist on and the blocklist off, the checkbox stays enabled.
            if ((isPersonalBlocklistEnabled == false) && (isPersonalWhitelistEnabled == false))
            {
                chkIsOutlookJunkSettingToME.Enabled = false;
            }
        }

        private bool IsAntiSpamEnabled()
        {
            return OutlookPluginHelper.IsAntiSpamEnabled();
        }

        /// <summary>
        /// The result is true only for AntiSpamStatus LICENSE_VALID or MAINTENANCE_EXPIRED, and the
        /// edition switch then applies its extra status test to editions other than Corporate and
        /// Enterprise.
        /// </summary>
        private bool IsASLicensed()
        {
            var oLicensingPageObj = MasterClass.GetRemotingHelperInstance().GetLicensePageInfo();


            var key = MasterClass.GetRemotingHelperInstance().GetLicenseKey();

            var featuresLicensed = oLicensingPageObj.LicenseType;

            if ((oLicensingPageObj.AntiSpamStatus != EngineLicenseStatus.LICENSE_VALID &&
                oLicensingPageObj.AntiSpamStatus != EngineLicenseStatus.MAINTENANCE_EXPIRED))
                return false;

            switch (featuresLicensed)
            {
                case LicenseType.EDITION_CORPORATE:
                case LicenseType.EDITION_ENTERPRISE:
                    break;
                default:
                    if ((oLicensingPageObj.AntiSpamStatus == EngineLicenseStatus.LICENSE_EXPIRED) ||
                        (oLicensingPageObj.AntiSpamStatus == EngineLicenseStatus.MAINTENANCE_FUTURE) ||
                        (oLicensingPageObj.AntiSpamStatus == EngineLicenseStatus.INVALID)) 
                    {
                        return false;
                    }
                    break;
            }

            return true;
        }
    }
}
