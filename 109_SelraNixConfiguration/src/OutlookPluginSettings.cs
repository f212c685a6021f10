/*
 * Builds the Outlook plugin button settings panel. On every load it wraps the panel in a localized
 * header and footer, then fetches whitelist, blocklist, user-management and Bayesian info through
 * the remoting helper and greys out checkboxes for features that cannot apply. Licensing and the
 * anti-spam switch are checked first, Active Directory use second, and only then do the
 * personal-list flags decide which list checkboxes are disabled. Page_Load only changes the
 * Enabled state of the checkboxes and never their checked state.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class OutlookPluginSettings : System.Web.UI.UserControl
    {
        protected Label PrefixContainer;
        protected Label lblDesc;
        protected Label lblSpamButtonTitle;
        protected CheckBox chkIsAddToSpamEnabled;
        protected Label lblSpamButtonDesc;
        protected CheckBox chkIsMoveToJunkEnabled;
        protected Label lblBlocklistDesc;
        protected CheckBox chkIsAddSenderToPBLEnabled;
        protected CheckBox chkIsAddDomainToPBLEnabled;
        protected Label lblNotSpamButtonTitle;
        protected CheckBox chkIsAddToLegitEnabled;
        protected Label lblNotSpamButtonDesc;
        protected CheckBox chkIsMoveToInboxEnabled;
        protected Label lblWhitelistDesc;
        protected CheckBox chkIsAddSenderToPWLEnabled;
        protected CheckBox chkIsAddDomainToPWLEnabled;
        protected CheckBox chkIsAddEmailToDiscussionEnabled;
        protected Label lblNoteTitle;
        protected Label lblNote;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// The strings provider is initialized before base.OnInit runs, so it is ready when
        /// Page_Load asks it for the header text.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
            base.OnInit(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The header combines the localized title with the button-settings icon, and
            // SuffixContainer below receives the matching closing markup.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/OutlookPluginSettings_ascx.Header"), "~/Img/outlook_button_settings.gif");
            
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
                      
            //setting up values
            WhitelistObj whiteObj = MasterClass.GetRemotingHelperInstance().GetWhiteListInfo();
            BlocklistObj blockObj = MasterClass.GetRemotingHelperInstance().GetBlocklistInfo();
            UserManagement userObj = MasterClass.GetRemotingHelperInstance().GetUserManagementObject();
            BayesianAnalysisObj bayesianObj = MasterClass.GetRemotingHelperInstance().GetBayesianInfo();

            bool isPersonalWhitelistEnabled = whiteObj.IsPersonalizedWhitelistEnabled;
            bool isPersonalBlocklistEnabled = blockObj.IsPersonalizedBlocklistEnabled;
            bool isActiveDirectory = userObj.UsingActiveDirectory;
            bool bayesianEnabled = bayesianObj.IsEnabled;
            bool isAntiSpamEnabled = IsAntiSpamEnabled();

            bool isAntiSpamLicensed = IsASLicensed();

            // Without a usable anti-spam license, or with anti-spam switched off, all four move
            // and add buttons are disabled. The personal-list flags are also forced off here, so
            // the two checks further down disable every list checkbox as well.
            if (!isAntiSpamLicensed || !isAntiSpamEnabled)
            {
                isPersonalWhitelistEnabled = false;
                isPersonalBlocklistEnabled = false;
                bayesianEnabled = false;

                chkIsMoveToInboxEnabled.Enabled = false;
                chkIsMoveToJunkEnabled.Enabled = false;
                chkIsAddToLegitEnabled.Enabled = false;
                chkIsAddToSpamEnabled.Enabled = false;
            }

            // Personal lists also count as off when Active Directory is not in use. For example,
            // if anti-spam is licensed and enabled and the personal whitelist is on but AD is not
            // used, all five list checkboxes end up disabled.
            if (isActiveDirectory == false)
            {
                isPersonalWhitelistEnabled = false;
                isPersonalBlocklistEnabled = false;
            }

            // An off personal whitelist disables three checkboxes, and the add-to-discussion one
            // is among them.
            if (isPersonalWhitelistEnabled == false)
            {
                chkIsAddDomainToPWLEnabled.Enabled = false;
                chkIsAddEmailToDiscussionEnabled.Enabled = false;
                chkIsAddSenderToPWLEnabled.Enabled = false;
            }

            if (isPersonalBlocklistEnabled == false)
            {
                chkIsAddDomainToPBLEnabled.Enabled = false;
                chkIsAddSenderToPBLEnabled.Enabled = false;
            }
        }

        private bool IsAntiSpamEnabled()
        {
            return OutlookPluginHelper.IsAntiSpamEnabled();
        }

        /// <summary>
        /// Returns true only when AntiSpamStatus is LICENSE_VALID or MAINTENANCE_EXPIRED. For
        /// example, LICENSE_EXPIRED returns false at the first check, while MAINTENANCE_EXPIRED on
        /// any edition returns true.
        /// </summary>
        private bool IsASLicensed()
        {
            var oLicensingPageObj = MasterClass.GetRemotingHelperInstance().GetLicensePageInfo();


            var key = MasterClass.GetRemotingHelperInstance().GetLicenseKey();

            var featuresLicensed = oLicensingPageObj.LicenseType;

            if ((oLicensingPageObj.AntiSpamStatus != EngineLicenseStatus.LICENSE_VALID &&
                oLicensingPageObj.AntiSpamStatus != EngineLicenseStatus.MAINTENANCE_EXPIRED))
                return false;

            // Corporate and Enterprise editions skip the extra status test, while other editions
            // are rejected for an expired, future-maintenance or invalid status.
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
