/*
 * Reports whether anti-spam scanning is enabled. It reads the ENABLED value of the AntiMalware and
 * ContentFiltering plugin-group rules into a ScanningGroupsManagerObj, closing each rule in a
 * finally block even if conversion throws. It then hands the object by reference to the remoting
 * helper's GetScanningGroupsInfo and returns IsAntiSpamEnabled as that call leaves it.
 */
using System;
using System.Web;
using System.Data;
using SelraNix.Configuration;
using MEC.ConfigurationServices;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class OutlookPluginHelper
    {
        public static bool IsAntiSpamEnabled()
        {
            ConfigurationService csConfigService = MasterClass.GetConfigurationServiceInstance();
            ScanningGroupsManagerObj SM = new ScanningGroupsManagerObj();

            IRule objRule = csConfigService.Read("Rule://plugingroups/<AntiMalware>");
            try
            {
                SM.IsAntiMalwareEnabled = Convert.ToBoolean(objRule.GetValue("ENABLED"));
            }
            finally
            {
                objRule.Close();
            }
            objRule = csConfigService.Read("Rule://plugingroups/<ContentFiltering>");
            try
            {
                SM.IsContentFilteringEnabled = Convert.ToBoolean(objRule.GetValue("ENABLED"));
            }
            finally
            {
                objRule.Close();
            }
            MasterClass.GetRemotingHelperInstance().GetScanningGroupsInfo(ref SM);
            return SM.IsAntiSpamEnabled;
        }
    }
}
