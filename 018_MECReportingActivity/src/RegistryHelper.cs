/*
 * Reads registry path settings from the "registrykey" section of registrykey.ini in the product
 * folder. Each method reads one key with an empty default and logs the result through
 * MiddleManHelper's logger.
 */
using System.Configuration;
using MEC.ReportingActivity;

namespace MEC.ReportingActivity
{
    static class RegistryHelper
    {
        /// <summary>
        /// A null, empty or whitespace productPath falls back to the ProductPath application
        /// setting. MiddleManHelper uses this result and strips a trailing '/' from it.
        /// </summary>
        public static string GetEmailSecurityRegistryPath(string productPath = null)
        {
            if (string.IsNullOrWhiteSpace(productPath)) productPath = ConfigurationManager.AppSettings["ProductPath"];
            var iniFile = new IniFile(productPath + "\\registrykey.ini");
            iniFile.Section = "registrykey";
            var emailSecurity = iniFile.GetStrVal("emailsecuritykey", "");
            MiddleManHelper.Log.Info(string.Format("Reading registrykey.ini...ok[{0}]", emailSecurity));
            return emailSecurity;
        }

        /// <summary>
        /// RefreshContextHelper appends \Engines\ENGCFG to this value to locate its Refresh value.
        /// </summary>
        public static string GetAntispamRegistryPath(string productPath = null)
        {
            if (string.IsNullOrWhiteSpace(productPath)) productPath = ConfigurationManager.AppSettings["ProductPath"];
            var iniFile = new IniFile(productPath + "\\registrykey.ini");
            iniFile.Section = "registrykey";
            var antispamKey = iniFile.GetStrVal("antispamkey", "");
            MiddleManHelper.Log.Info(string.Format("Reading registrykey.ini...ok[{0}]", antispamKey));
            return antispamKey;
        }

        /// <summary>
        /// Returns the value of the "suitekey" entry, read the same way as the other two keys.
        /// </summary>
        public static string GetProductRegistryPath(string productPath = null)
        {
            if (string.IsNullOrWhiteSpace(productPath)) productPath = ConfigurationManager.AppSettings["ProductPath"];
            var iniFile = new IniFile(productPath + "\\registrykey.ini");
            iniFile.Section = "registrykey";
            var productpath = iniFile.GetStrVal("suitekey", "");
            MiddleManHelper.Log.Info(string.Format("Reading registrykey.ini...ok[{0}]", productpath));
            return productpath;
        }
    }
}
