/*
 * Serves the multi-server role page. On load it checks the license, disables the tab pages when
 * that check fails, and sets the captions of the two tabs. Browser script talks to it through
 * static web methods. Each one fetches the centralization settings through
 * MasterClass.GetRemotingHelperInstance() and works on them; Save and UnEnroll then write the
 * whole object back with SetCentralizationSettings. Load blanks the password before returning it.
 * Save, TestMasterConnection and TestSlaveConnection take an isPasswordFake flag that makes them
 * use the stored password instead of the one sent in. The two test methods log errors and report
 * false, while Save and UnEnroll log and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.Services;
using MEC.Configuration.Base;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
    /// <summary>
    /// ASP.NET assigns these fields from the controls with matching IDs in the markup; pv1 and pv2
    /// hold the user controls shown on the two tabs.
    /// </summary>
    public class Multiserver_RoleConfig : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label expiry_label;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel PN_Space;
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView PageView1;
        protected MultiServer_RoleConfigMultiNodeSetup pv1;
        protected Telerik.Web.UI.RadPageView PageView2;
        protected MultiServer_RoleConfigSync pv2;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        /// <summary>
        /// Runs the strings provider's ISupportInitialize BeginInit/EndInit pair during page init,
        /// so the provider has been through it before Page_Load calls GetString.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit(); 
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            string errorLabelString = "";
            // GetPageLicenseInfo reports through its result whether the page may be used, and can
            // write a message into errorLabelString through the ref parameter; a false result
            // disables the whole multi-page.
            if (!MasterClass.GetPageLicenseInfo(ref errorLabelString, FeatureType.Any, this.StringsProvider1))
            {
                RadMultiPage1.Enabled = false;
            }

            // The message is shown whenever one was written, whatever the license result was, so
            // text can appear while the page stays enabled.
            if (errorLabelString.Length > 0)
            {
                expiry_label.Text = errorLabelString;
                expiry_label.Visible = true;
            }

            // Captions come from the strings provider by key. The markup must define tabs with the
            // values MultiNodeSetup and ConfigurationSync, or FindTabByValue finds no tab and
            // setting Text throws.
            RadTabStrip1.Tabs.FindTabByValue("MultiNodeSetup").Text = this.StringsProvider1.GetString("/Multiserver_RoleConfig_aspx.MultiNodeSetup");
            RadTabStrip1.Tabs.FindTabByValue("ConfigurationSync").Text = this.StringsProvider1.GetString("/Multiserver_RoleConfig_aspx.ConfigurationSync");
        }

        /// <summary>
        /// Returns this server's centralization settings to the browser. A slave shows its master's
        /// host list instead of its own, an empty list gets one default entry, and the password is
        /// blanked before the object leaves.
        /// </summary>
        [WebMethod]
        public static CentralizationObj Load()
        {
            CentralizationObj centralizationObj = null;
            try
            {
                centralizationObj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                // Only the Slave case changes anything; Master, Standalone and any other status
                // keep the local host list.
                switch (centralizationObj.MultiNodeSetup.Status)
                {
                    case MultiNodeStatus.Slave:
                        {
                            CentralizationObj slaveServerObj = MasterClass.GetRemotingHelperInstance().GetMasterCentralizationSettings(); //to be able to view the host name list of the master
                            centralizationObj.MultiNodeSetup.HostNames = slaveServerObj.MultiNodeSetup.HostNames;
                        }
                        break;
                    case MultiNodeStatus.Master:
                        break;
                    case MultiNodeStatus.Standalone:
                        break;
                    default:
                        break;
                }
                // Runs after the Slave replacement, so a slave whose master reports no hosts also
                // gets the default entry. That entry holds this machine's web address path, the
                // literal ports "9095", "9095" and "9096", and Standalone status.
                if (centralizationObj.MultiNodeSetup.HostNames.Count == 0)
                {
                    centralizationObj.MultiNodeSetup.HostNames.Add(new CentralizationHost(MasterClass.GetRemotingHelperInstance().GetWebAddressPath(), "9095", "9095", "9096", CentralizedServerStatus.Standalone));
                }
                // Cleared on every successful return, so the stored password is not sent to the
                // browser; Save and the test methods use isPasswordFake to keep working with the
                // stored value.
                centralizationObj.MultiNodeSetup.Password = string.Empty;
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Load() - " + ex);
                // On failure the error is logged and whatever was fetched is returned, which is
                // null if GetCentralizationSettings itself threw; if an object exists, its
                // password is still blanked first.
                if (centralizationObj != null && centralizationObj.MultiNodeSetup != null)
                {
                    centralizationObj.MultiNodeSetup.Password = string.Empty;
                }
            }
            return centralizationObj;
        }


        /// <summary>
        /// Writes the values posted by the page into the stored centralization settings. The
        /// parameters from isGeneralSettingsEnabled on are optional and default to false, so a
        /// caller that leaves them out switches those sync categories off.
        /// </summary>
        [WebMethod]
        public static void Save(
            int status,
            string username,
            string password,
            bool isPasswordFake,
            string masterConfigPort,
            int quarAndReportStatus,
            string quarAndReportHost,
            string masterQuarPort,
            string url,
            string slaveConfigPort,
            string slaveQuarPort,
            bool isAutoWhitelistEnabled,
            bool isDecompressionEnabled,
            bool isGlobalWLEnabled,
            bool isGlobalBLEnabled,
            bool isPersonalWLBLEnabled,
            bool isAttachmentFilteringEnabled,
            bool isAdvancedFilteringEnabled,
            bool isKeywordFilteringEnabled,
            bool isGeneralSettingsEnabled = false,
            bool isLocalDomainsEnabled = false,
            bool isAccessControlEnabled = false,
            bool isPerimeterSmtpServersEnabled = false,
            bool isAvConfigurationEnabled = false,
            bool isAdvancedEmailSecuritySettingsEnabled = false,
            bool isTemplatesEnabled = false)
        {
            try
            {
                // Only these five strings are URL-decoded; the other port strings are stored as
                // received.
                masterConfigPort = System.Web.HttpUtility.UrlDecode(masterConfigPort);
                username = System.Web.HttpUtility.UrlDecode(username);
                password = System.Web.HttpUtility.UrlDecode(password);
                quarAndReportHost = System.Web.HttpUtility.UrlDecode(quarAndReportHost);
                url = System.Web.HttpUtility.UrlDecode(url);

                // The current settings are read first and changed in place, so any field not
                // assigned below keeps its stored value.
                CentralizationObj centralizationObj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                centralizationObj.MultiNodeSetup.Status = (MultiNodeStatus)status;
                centralizationObj.MultiNodeSetup.Username = username;
                // When isPasswordFake is true, the posted password is ignored and the stored one
                // stays. This matches Load, which sends the password back blank.
                if (!isPasswordFake)
                {
                    centralizationObj.MultiNodeSetup.Password = password;
                }
                // The posted status goes to both reporting and quarantine before the switch, so
                // the Master branch can still override it with Local.
                centralizationObj.ReportingSettings.Status = centralizationObj.QuarantineSettings.Status = (CentralizationStatus)quarAndReportStatus;

                // Standalone and any other status match no case here. Host URLs and local ports
                // keep their stored values, while MasterURL and the sync flags below are still
                // written.
                switch (centralizationObj.MultiNodeSetup.Status)
                {
                    case MultiNodeStatus.Master:
                        {
                            // Example for a master. A host that is this machine sets both statuses
                            // to Local and both URLs to this machine's web address. If the same
                            // name is also in the node list, the second check replaces the URL
                            // with that listed host's URL. A blank host clears both URLs but keeps
                            // the posted status.
                            if (!string.IsNullOrWhiteSpace(quarAndReportHost))
                            {
                                if (MasterClass.GetRemotingHelperInstance().IsLocalMachine(quarAndReportHost))
                                {
                                    centralizationObj.ReportingSettings.Status = centralizationObj.QuarantineSettings.Status = CentralizationStatus.Local;
                                    centralizationObj.ReportingSettings.HostURL = centralizationObj.QuarantineSettings.HostURL = MasterClass.GetRemotingHelperInstance().GetWebAddressPath();
                                }

                                if (centralizationObj.MultiNodeSetup.IsHostNameExist(quarAndReportHost))
                                {
                                    centralizationObj.ReportingSettings.HostURL = centralizationObj.QuarantineSettings.HostURL = centralizationObj.MultiNodeSetup.GetHost(quarAndReportHost).URL;
                                }
                            }
                            else
                            {
                                centralizationObj.ReportingSettings.HostURL = centralizationObj.QuarantineSettings.HostURL = string.Empty;
                            }
                            // A master takes its ports from the master fields of the form; the
                            // Slave branch uses the slave fields.
                            centralizationObj.ReportingSettings.LocalPort = centralizationObj.QuarantineSettings.LocalPort = masterQuarPort;
                            centralizationObj.MultiNodeSetup.LocalPort = masterConfigPort;
                        }
                        break;
                    case MultiNodeStatus.Slave:
                        {
                            // A slave ignores the posted quarAndReportHost and works from the
                            // stored quarantine RemoteServer, which drives both quarantine and
                            // reporting. A local match here changes only the status. The URL
                            // changes only when that server is in the node list; otherwise it
                            // keeps its stored value.
                            if (!string.IsNullOrWhiteSpace(centralizationObj.QuarantineSettings.RemoteServer))
                            {
                                if(MasterClass.GetRemotingHelperInstance().IsLocalMachine(centralizationObj.QuarantineSettings.RemoteServer))
                                {
                                    centralizationObj.ReportingSettings.Status = centralizationObj.QuarantineSettings.Status = CentralizationStatus.Local;
                                }
                                if (centralizationObj.MultiNodeSetup.IsHostNameExist(centralizationObj.QuarantineSettings.RemoteServer))
                                {
                                    centralizationObj.ReportingSettings.HostURL = centralizationObj.QuarantineSettings.HostURL = centralizationObj.MultiNodeSetup.GetHost(centralizationObj.QuarantineSettings.RemoteServer).URL;
                                }
                            }
                            centralizationObj.ReportingSettings.LocalPort = centralizationObj.QuarantineSettings.LocalPort = slaveQuarPort;
                            centralizationObj.MultiNodeSetup.LocalPort = slaveConfigPort;                            
                        }
                        break;
                }
                // MasterURL is written for every status, including Master and Standalone.
                centralizationObj.MultiNodeSetup.MasterURL = url;
                centralizationObj.ConfigurationSync.IsAutoWhitelistEnabled = isAutoWhitelistEnabled;
                centralizationObj.ConfigurationSync.IsGlobalWLEnabled = isGlobalWLEnabled;
                centralizationObj.ConfigurationSync.IsGlobalBLEnabled = isGlobalBLEnabled;
                centralizationObj.ConfigurationSync.IsPersonalWLBLEnabled = isPersonalWLBLEnabled;
                centralizationObj.ConfigurationSync.IsKeywordFilteringEnabled = isKeywordFilteringEnabled;
                centralizationObj.ConfigurationSync.IsAttachmentFilteringEnabled = isAttachmentFilteringEnabled;
                centralizationObj.ConfigurationSync.IsDecompressionEnabled = isDecompressionEnabled;
                centralizationObj.ConfigurationSync.IsAdvancedFilteringEnabled = isAdvancedFilteringEnabled;
                centralizationObj.ConfigurationSync.IsGeneralSettingsEnabled = isGeneralSettingsEnabled;
                centralizationObj.ConfigurationSync.IsLocalDomainsEnabled = isLocalDomainsEnabled;
                centralizationObj.ConfigurationSync.IsAccessControlEnabled = isAccessControlEnabled;
                centralizationObj.ConfigurationSync.IsPerimeterSmtpServersEnabled = isPerimeterSmtpServersEnabled;
                centralizationObj.ConfigurationSync.IsAvConfigurationEnabled = isAvConfigurationEnabled;
                centralizationObj.ConfigurationSync.IsAdvancedEmailSecuritySettingsEnabled = isAdvancedEmailSecuritySettingsEnabled;
                centralizationObj.ConfigurationSync.IsTemplatesEnabled = isTemplatesEnabled;

                // All the changes above reach storage through this one call at the end.
                MasterClass.GetRemotingHelperInstance().SetCentralizationSettings(centralizationObj, false);
            }
            catch(Exception ex)
            {
                // Logged and then rethrown, so the browser's call reports an error instead of
                // success.
                MasterClass.LogError("Save() - " + ex);
                throw;
            }
        }


        /// <summary>
        /// Checks whether this machine can reach a master with the given settings.
        /// configurationPort is passed on without URL-decoding. Any exception is logged and turned
        /// into false, so the caller sees a thrown error the same way as a failed test.
        /// </summary>
        [WebMethod]
        public static bool TestMasterConnection(bool networkHasQuarHost, string quarHost, string quarAndReportPort, string username, string password, bool isPasswordFake, string configurationPort)
        {
            bool result = false;
            try
            {
                quarHost = System.Web.HttpUtility.UrlDecode(quarHost);
                quarAndReportPort = System.Web.HttpUtility.UrlDecode(quarAndReportPort);
                username = System.Web.HttpUtility.UrlDecode(username);
                password = System.Web.HttpUtility.UrlDecode(password);

                if(isPasswordFake) //get the real password
                {
                    CentralizationObj centralizationObj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                    password = centralizationObj.MultiNodeSetup.Password;
                }

                result = MasterClass.GetRemotingHelperInstance().TestMasterSettings(networkHasQuarHost, quarHost, quarAndReportPort, username, password, configurationPort);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("TestMasterConnection() - " + ex);
            }
            return result;
        }

        /// <summary>
        /// Follows the same pattern as TestMasterConnection for the slave side. All five strings
        /// are URL-decoded, a fake password is swapped for the stored one, and any exception yields
        /// false after being logged.
        /// </summary>
        [WebMethod]
        public static bool TestSlaveConnection(string url, string username, string password, bool isPasswordFake, string configPort, string quarPort, bool isTransferToHost)
        {
            bool result = false;
            try
            {
                url = System.Web.HttpUtility.UrlDecode(url);
                username = System.Web.HttpUtility.UrlDecode(username);
                password = System.Web.HttpUtility.UrlDecode(password);
                configPort = System.Web.HttpUtility.UrlDecode(configPort);
                quarPort = System.Web.HttpUtility.UrlDecode(quarPort);

                if (isPasswordFake) //get the real password
                {
                    CentralizationObj centralizationObj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                    password = centralizationObj.MultiNodeSetup.Password;
                }

                result = MasterClass.GetRemotingHelperInstance().TestSlaveSettings(url, username, password, configPort, quarPort, isTransferToHost);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("TestSlaveConnection() - " + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Removes the node named by slave from this server's host list. Quarantine or reporting
        /// that points at that machine is detached, and then the settings are saved. A null slave
        /// throws on ToLowerInvariant; the error is logged and rethrown.
        /// </summary>
        [WebMethod]
        public static void UnEnroll(string slave)
        {
            try
            {
                CentralizationObj centralizationObj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                // The first pass compares server names case-insensitively, so a slave value of
                // "NODE2" matches a stored "node2". Every match is collected, so duplicate entries
                // for one name are all removed.
                List<CentralizationHost> matchingHosts = centralizationObj.MultiNodeSetup.HostNames.Where(hostName => hostName.Server.ToLowerInvariant() == slave.ToLowerInvariant()).ToList();
                if(matchingHosts.Count() == 0) //we didn't find it via host name, look into the ips
                {
                    // IsMachinesTheSame is called once per stored host, and only when no name
                    // matched, so a name match skips the machine comparison.
                    matchingHosts = centralizationObj.MultiNodeSetup.HostNames.Where(hostName => MasterClass.GetRemotingHelperInstance().IsMachinesTheSame(hostName.Server, slave)).ToList();
                }
                // matchingHosts is its own list built by ToList, so removing entries from
                // HostNames inside this loop does not change the sequence being enumerated.
                foreach(CentralizationHost host in matchingHosts)
                {
                    centralizationObj.MultiNodeSetup.HostNames.Remove(host);
                    // Quarantine and reporting are checked separately because each has its own
                    // RemoteServer. A setting that points at the removed machine is set to None
                    // and its URL is cleared; a blank RemoteServer is skipped.
                    if(!string.IsNullOrWhiteSpace(centralizationObj.QuarantineSettings.RemoteServer) && MasterClass.GetRemotingHelperInstance().IsMachinesTheSame(centralizationObj.QuarantineSettings.RemoteServer, host.Server))
                    {
                        centralizationObj.QuarantineSettings.Status = CentralizationStatus.None;
                        centralizationObj.QuarantineSettings.HostURL = string.Empty;
                    }
                    if (!string.IsNullOrWhiteSpace(centralizationObj.ReportingSettings.RemoteServer) && MasterClass.GetRemotingHelperInstance().IsMachinesTheSame(centralizationObj.ReportingSettings.RemoteServer, host.Server))
                    {
                        centralizationObj.ReportingSettings.Status = CentralizationStatus.None;
                        centralizationObj.ReportingSettings.HostURL = string.Empty;
                    }
                }
                // The settings are written even when nothing matched; in that case the object goes
                // back without changes.
                MasterClass.GetRemotingHelperInstance().SetCentralizationSettings(centralizationObj, false);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("UnEnroll() - " + ex);
                throw;
            }
        }
    }
}
