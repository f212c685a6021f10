/*
 * Loads the Trojan scanning rule from a configuration service into a TrojanInfo. The stored
 * security level becomes three exclusive flags, the remaining settings are read as booleans, and
 * the log file path is read as text. The rule is read once, copied field by field and then closed.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using System.Web;

namespace SelraNix.Configuration
{
	public class TrojanHelper 
	{
        /// <summary>
        /// Because trojanInfo is passed by ref, the assignments are visible to the caller even if
        /// TrojanInfo is a value type.
        /// </summary>
        public static void ProcessTrojanRule(MEC.ConfigurationServices.ConfigurationService configurationService, ref TrojanInfo trojanInfo)
        {
            if (configurationService == null)
            {
                throw new ArgumentNullException("configurationService");
            }

            IRule rule = configurationService.Read("Rule://sed/sed");

            int seclevel = 0;
            // string.Format turns a null value into an empty string, so a missing or non-numeric
            // level parses to 0 and reaches the default case.
            int.TryParse(string.Format("{0}", rule.GetValue("SECURITYLEVEL")), out seclevel);

            // Smaller stored numbers mean stricter scanning: 100 maps to high, 500 to medium and
            // 2000 to low. Any other value leaves the three flags as the caller set them.
            switch (seclevel)
            {
                case 100:
                    trojanInfo.securitylow = false;
                    trojanInfo.securitymedium = false;
                    trojanInfo.securityhigh = true;
                    break;
                case 500:
                    trojanInfo.securitylow = false;
                    trojanInfo.securitymedium = true;
                    trojanInfo.securityhigh = false;
                    break;
                case 2000:
                    trojanInfo.securitylow = true;
                    trojanInfo.securitymedium = false;
                    trojanInfo.securityhigh = false;
                    break;
                default:
                    Trace.WriteLine("Unsupported sec level, using values as it is.");
                    break;
            }
            trojanInfo.enabled = GetBool(rule.GetValue("ENABLERULE"));
            trojanInfo.checkinbound = GetBool(rule.GetValue("SCANINBOUND"));
            trojanInfo.checkoutbound = GetBool(rule.GetValue("SCANOUTBOUND"));
            trojanInfo.notifyuser = GetBool(rule.GetValue("NOTIFYUSER"));
            trojanInfo.notifyadmin = GetBool(rule.GetValue("NOTIFYMANAGER"));
            trojanInfo.log = GetBool(rule.GetValue("LOG"));
            trojanInfo.logfile = string.Format("{0}", rule.GetValue("LOGFILE"));
            rule.Close();
        }

        /// <summary>
        /// Returns true only for text that bool.TryParse reads as true, such as True or true; null,
        /// 1 or yes all give false.
        /// </summary>
        private static bool GetBool(object data)
        {
            bool response = false;
            bool.TryParse(string.Format("{0}", data), out response);
            return response;
        }
    }
}
