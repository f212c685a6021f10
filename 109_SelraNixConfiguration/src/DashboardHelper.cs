/*
 * Turns scan modules into display text for the dashboard. GetScanModuleString looks a module up in
 * a table of string-resource keys and localizes it through the given provider, falling back to the
 * enum name for modules missing from the table. HandleMs365PassthroughtQuarantine uses that text
 * to replace an email log's result string with a quarantine link when one ScanAction bit is set.
 */
using MailEssentials.StringsProvider;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class DashboardHelper
    {

        /// <summary>
        /// A null provider throws before the lookup, even for modules that would fall back to their
        /// enum name.
        /// </summary>
        public static string GetScanModuleString(SCANMODULE scanModule, MEStringsProvider stringsProvider)
        {
            if (stringsProvider == null)
            {
                throw new ArgumentNullException("stringsProvider");
            }
            IDictionary<SCANMODULE, string> sMStringMapped = GetScanModuleData();
            if (sMStringMapped.ContainsKey(scanModule))
            {
                return stringsProvider.GetString(sMStringMapped[scanModule]);
            }
            // Modules outside the table come back as their enum member name, unlocalized.
            return scanModule.ToString();
        }

        /// <summary>
        /// When ScanAction has the 8192 bit set, ScanResultString becomes an underlined link that
        /// opens an external quarantine page in a new tab. The link reads the localized Quarantined
        /// text with a fixed suffix and the module name in brackets, and true is returned.
        /// Otherwise the log is left unchanged and false is returned.
        /// </summary>
        public static bool HandleMs365PassthroughtQuarantine(EmailLog emailLog, MEStringsProvider sp)
        {
            if((emailLog.ScanAction & 8192) != 0)
            {
                string quarantined = string.Concat(sp.GetString("/DashboardLogs_ascx.Quarantined"), " (MS365)");
                string mendSignature = DashboardHelper.GetScanModuleString(emailLog.ScanModule, sp);
                emailLog.ScanResultString = string.Format("<a style='text-decoration:underline;cursor:pointer;color:black' href='https://security.microsoft.com/quarantine' target='_blank'>{0} [{1}]</a>", quarantined, mendSignature);
                
                return true;
            }

            return false;
        }

        #region Private Methods

        /// <summary>
        /// A new dictionary is built on every call; the collection initializer would throw
        /// ArgumentException at run time if a module were listed twice.
        /// </summary>
        private static IDictionary<SCANMODULE, string> GetScanModuleData()
        {
            Dictionary<SCANMODULE, string> sMStringMapped = new Dictionary<SCANMODULE, string>
			{
				{
					SCANMODULE.ZENVIVIO,
					"ZenvivioModule"
				},
				{
					SCANMODULE.BitDefender,
					"BitDefenderModule"
				},
				{
					SCANMODULE.AviraDefender,
					"AviraModule"
				},
				{
					SCANMODULE.McAfee,
					"McAfeeModule"
				},
				{
					SCANMODULE.Sophos,
					"SophosModule"
				},
				{
					SCANMODULE.TrojanAndExecutable,
					"TrojanModule"
				},
				{
					SCANMODULE.EmailExploit,
					"EmailExploitModule"
				},
				{
					SCANMODULE.SpamRazer,
					"SpamRazerModule"
				},
				{
					SCANMODULE.Phishing,
					"AntiPhishingModule"
				},
				{
					SCANMODULE.SMTPvalidation,
					"DirectoryHarvestingModule"
				},
				{
					SCANMODULE.Blocklist,
					"EmailBlocklistModule"
				},
				{
					SCANMODULE.IPDNS,
					"IPDNSModule"
				},
				{
					SCANMODULE.URIIPDNS,
					"URIDNSModule"
				},
				{
					SCANMODULE.SPF,
					"SenderPolicyFrameworkModule"
				},
				{
					SCANMODULE.Greylist,
					"GreylistModule"
				},
				{
					SCANMODULE.HeaderChecking,
					"HeaderCheckingModule"
				},
				{
					SCANMODULE.Bayesian,
					"BayesianModule"
				},
				{
					SCANMODULE.Whitelist,
					"WhitelistModule"
				},
				{
					SCANMODULE.KeyWordChecking,
					"KeywordFilteringModule"
				},
				{
					SCANMODULE.AttachmentChecking,
					"AttachmentFilteringModule"
				},
				{
					SCANMODULE.Archive,
					"DecompressionModule"
				},
				{
					SCANMODULE.ContentCheck,
					"AdvancedContentFilteringModule"
				},
				{
					SCANMODULE.Newsender,
					"NewSendersModule"
				},
				{
					SCANMODULE.HTMLSanitizer,
					"HTMLSanitizerModule"
				},
				{
					SCANMODULE.NaiveBayes,
					"SpamKeywordChecking"
				},
				{
					SCANMODULE.VSAPI,
					"VSE"
				},
				{
					SCANMODULE.Spoofing,
					"AntiSpoofing"
				},
				{
					SCANMODULE.UserGlobalBlocked,
					"PersonalBlocklist"
				},
				{
					SCANMODULE.UserGlobalWhitelist,
					"PersonalWhitelist"
				},
				{
					SCANMODULE.IPBlocklist,
					"IPBlocklist"
				},
				{
					SCANMODULE.LanguageDetection,
					"LanguageDetection"
				}
			};
            return sMStringMapped;
        }

        #endregion Private Methods
    }
}
