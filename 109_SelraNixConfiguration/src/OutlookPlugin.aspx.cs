/*
 * Runs the Outlook plugin settings page. On load it checks the license and whether the Outlook
 * plugin feature group is enabled, and disables the tab pages and shows a message when either
 * check fails. Browser script reads the settings through Load and posts every option to Save. Save
 * builds a fresh settings object, works out the two global whitelist/blocklist flags from the
 * posted options and the server's anti-spam state, and stores the object. IsASLicensed feeds both
 * the global flags and the stored IsLicensed value.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.Services;
using MEC.Configuration.Base;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
    public class OutlookPlugin : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label expiry_label;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel PN_Space;
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView PageView1;
        protected OutlookPluginSettings Pv1;
        protected Telerik.Web.UI.RadPageView Pageview2;
        protected OutlookPluginSync Pv2;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit(); 
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            string errorLabelString = "";
            // A failed license check disables the multi-page; any message written through the ref
            // parameter is shown below whatever the result.
            if (!MasterClass.GetPageLicenseInfo(ref errorLabelString, FeatureType.Any, this.StringsProvider1))
            {
                RadMultiPage1.Enabled = false;
            }

            if (errorLabelString.Length > 0)
            {
                expiry_label.Text = errorLabelString;
                expiry_label.Visible = true;
            }

            RadTabStrip1.Tabs.FindTabByValue("Buttons").Text = this.StringsProvider1.GetString("/OutlookPlugin_aspx.ButtonsTab");
            RadTabStrip1.Tabs.FindTabByValue("Synchronize").Text = this.StringsProvider1.GetString("/OutlookPlugin_aspx.SynchronizeTab");
            // The plugin check runs only when the license check passed. When the plugin group is
            // disabled, the feature message replaces any license text in expiry_label.
            if (RadMultiPage1.Enabled)
            {
                bool pluginEnabled = MasterClass.IsPluginGroupEnabled(GroupedPlugin.OutlookPlugin);
                if(!pluginEnabled)
                {
                    RadMultiPage1.Enabled = pluginEnabled;
                    expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(this.StringsProvider1);
                    expiry_label.Visible = true;
                }
            }
        }
        /// <summary>
        /// Passes null as the only argument to GetOutlookPluginConfigSettings and returns its
        /// result as is. There is no try/catch, so exceptions reach the caller.
        /// </summary>
        [WebMethod]
        public static OutlookPluginConfigurationSettings Load()
        {
            return MasterClass.GetRemotingHelperInstance().GetOutlookPluginConfigSettings(null);
        }

        [WebMethod]
        public static void Save(
            bool isMoveToJunkEnabled,
            bool isAddToSpamEnabled,
            bool isAddSenderToPBLEnabled,
            bool isAddDomainToPBLEnabled,
            bool isMoveToInboxEnabled,
            bool isAddToLegitEnabled,
            bool isAddSenderToPWLEnabled,
            bool isAddDomainToPWLEnabled,
            bool isAddEmailToDiscussionEnabled,
            bool isShowConsoleButton,
            bool isOverrideOutlookJunk,
            bool isOutlookJunkSettingToME,
            bool isOutlookContactsToMEPWL)
        {
            try
            {
                // A new object is filled instead of the stored one, so any property not set below
                // is saved with its default value.
                OutlookPluginConfigurationSettings outlookPluginConfigurationSettings = new OutlookPluginConfigurationSettings();
                outlookPluginConfigurationSettings.IsMoveToJunkEnabled = isMoveToJunkEnabled;
                outlookPluginConfigurationSettings.IsAddToSpamEnabled = isAddToSpamEnabled;
                outlookPluginConfigurationSettings.IsAddSenderToPBLEnabled = isAddSenderToPBLEnabled;
                outlookPluginConfigurationSettings.IsAddDomainToPBLEnabled = isAddDomainToPBLEnabled;
                outlookPluginConfigurationSettings.IsMoveToInboxEnabled = isMoveToInboxEnabled;
                outlookPluginConfigurationSettings.IsAddToLegitEnabled = isAddToLegitEnabled;
                outlookPluginConfigurationSettings.IsAddSenderToPWLEnabled = isAddSenderToPWLEnabled;
                outlookPluginConfigurationSettings.IsAddDomainToPWLEnabled = isAddDomainToPWLEnabled;
                outlookPluginConfigurationSettings.IsAddEmailToDiscussionEnabled = isAddEmailToDiscussionEnabled;
                outlookPluginConfigurationSettings.IsOutlookJunkSettingToME = isOutlookJunkSettingToME;
                outlookPluginConfigurationSettings.IsOutlookContactsToMEPWL = isOutlookContactsToMEPWL;
                outlookPluginConfigurationSettings.IsShowConsoleButton = isShowConsoleButton;
                outlookPluginConfigurationSettings.IsOverrideOutlookJunkEnabled = isOverrideOutlookJunk;
                // Both global flags start true, and the checks below can only clear them: each
                // condition can turn a flag off, and none can turn it back on.
                outlookPluginConfigurationSettings.IsAddToGlobalBLEnabled = true;
                outlookPluginConfigurationSettings.IsAddToGlobalWLEnabled = true;
#region Add To Global WL / BL handling
                WhitelistObj whiteInfo = MasterClass.GetRemotingHelperInstance().GetWhiteListInfo();
                BlocklistObj blockInfo = MasterClass.GetRemotingHelperInstance().GetBlocklistInfo();
                bool generalWLEnabled = whiteInfo.IsGeneralWhitelistEnabled;
                bool generalBlockEnabled = blockInfo.IsEnabled;
                bool isAntiSpamEnabled = MasterClass.GetRemotingHelperInstance().IsAntiSpamEnabled();
                bool isASLicensed = IsASLicensed();
                // Example: anti-spam is on and licensed, isAddToSpamEnabled and
                // isAddToLegitEnabled are true, the general whitelist is on and the blocklist is
                // off. The WL flag stays true, and the blocklist check clears the BL flag.
                if(!isAntiSpamEnabled || !isASLicensed)
                {
                    outlookPluginConfigurationSettings.IsAddToGlobalBLEnabled = false;
                    outlookPluginConfigurationSettings.IsAddToGlobalWLEnabled = false;
                }
                // The blocklist flag follows the add-to-spam button and the whitelist flag follows
                // the add-to-legit button.
                if (!isAddToSpamEnabled)
                {
                    outlookPluginConfigurationSettings.IsAddToGlobalBLEnabled = false;
                }
                if (!isAddToLegitEnabled)
                {
                    outlookPluginConfigurationSettings.IsAddToGlobalWLEnabled = false;
                }
                // The server's own whitelist and blocklist switches, read above from
                // GetWhiteListInfo and GetBlocklistInfo, gate the matching flag.
                if(!generalWLEnabled)
                {
                    outlookPluginConfigurationSettings.IsAddToGlobalWLEnabled = false;
                }
                if(!generalBlockEnabled)
                {
                    outlookPluginConfigurationSettings.IsAddToGlobalBLEnabled = false;
                }
#endregion
                // The same license result used for the global flags is stored with the settings.
                outlookPluginConfigurationSettings.IsLicensed = isASLicensed;
                MasterClass.GetRemotingHelperInstance().SaveOutlookPluginConfigSettings(outlookPluginConfigurationSettings);
            }
            catch (Exception ex)
            {
                // Logged and then rethrown, so the browser call fails instead of reporting
                // success.
                MasterClass.LogError("Save - " + ex);
                throw;
            }
        }

        /// <summary>
        /// Decides from the license page info whether anti-spam counts as licensed. Any
        /// AntiSpamStatus other than perSrvNone or perSrvExpired returns false at once. Otherwise
        /// the license type is checked, and the types none and trial go straight to true.
        /// </summary>
        private static bool IsASLicensed()
        {
            LicensingPageObj licensingPageObj = MasterClass.GetRemotingHelperInstance().GetLicensePageInfo();
            if (licensingPageObj.AntiSpamStatus != EngineLicenseStatus.perSrvNone && licensingPageObj.AntiSpamStatus != EngineLicenseStatus.perSrvExpired)
            {
                //something's wrong
                return false;
            }
            else
            {
                string strKey = MasterClass.GetRemotingHelperInstance().GetLicenseKey();
                switch (licensingPageObj.LicenseType)
                {
                    case LicenseType.none:
                    case LicenseType.trial:
                        break;
                    default:
                        if (licensingPageObj.AntiSpamStatus == EngineLicenseStatus.NoSubscr || licensingPageObj.AntiSpamStatus == EngineLicenseStatus.ErrLic || licensingPageObj.AntiSpamStatus == EngineLicenseStatus.NotInstalled)
                        {
                            //something's wrong
                            return false;
                        }
                        break;

                }
            }
            return true;
        }
    }
}
