/*
 * Maps scanning modules to the display names that form per-module counter names, and lists which
 * modules get those counters in the antispam category. The installer and
 * AntispamPerformanceCounters.SubmitPluginMetrics both look names up in Map, so a module id
 * missing from it throws KeyNotFoundException in either place.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MEC.Configuration.Base;

namespace MailEssentials.PerformanceCounters.Metadata
{
    internal class ScanningModuleCounters
    {
        /// <summary>
        /// Each display name is substituted into the '{0}' of every module template, so
        /// URIDNSBLOCKLIST_AGENT gives "Module 'URIDnsBlocklist' - Spam Detected". Renaming an
        /// entry renames its counters, and the installer then recreates the category because the
        /// old names no longer match.
        /// </summary>
        internal static Dictionary<SCANMODULE, string> Map = new Dictionary<SCANMODULE, string>
        {
            {SCANMODULE.BITDEFENDER_AGENT, "Bitdefender"},
            {SCANMODULE.KASPERSKY_AGENT, "Kasperskky"},
            {SCANMODULE.AVIRA_AGENT, "Avira"},
            {SCANMODULE.TROJAN_AGENT, "Trojan"},
            {SCANMODULE.EMAIL_EXPLOIT, "Email_exploit"},
            {SCANMODULE.SPAMRAZER_AGENT, "Spamrazer"},
            {SCANMODULE.PHISHING_AGENT, "Antiphishing"},
            {SCANMODULE.DIRHARVESTING_AGENT, "DirectoryHarvesting"},
            {SCANMODULE.EMAILBLOCKLIST_AGENT, "EmailBlocklist"},
            {SCANMODULE.IPDNSBLOCKLIST_AGENT, "IPDnsBlocklist"},
            {SCANMODULE.URIDNSBLOCKLIST_AGENT, "URIDnsBlocklist"},
            {SCANMODULE.SPF_AGENT, "Spf"},
            {SCANMODULE.GREYLIST_AGENT, "Greylist"},
            {SCANMODULE.HEADERCHECK_AGENT, "HeaderChecking"},
            {SCANMODULE.BAYESIAN_AGENT, "Bayesian"},
            {SCANMODULE.WHITELIST_AGENT, "Whitelist"},
            {SCANMODULE.KEYWORD_AGENT, "KeywordFiltering"},
            {SCANMODULE.ATTACHMENT_AGENT, "AttachmentFilter"},
            {SCANMODULE.DECOMPRESSION_ENGINE, "Decompression"},
            {SCANMODULE.ADVANCED_CONTENT_FILTER, "AdvancedContentFilter"},
            {SCANMODULE.NEW_SENDERS, "NewSenders"},
            {SCANMODULE.HTMLSANITIZER_AGENT, "HtmlSanitizer"},
            {SCANMODULE.SPAMKEYWORDCHECK_AGENT, "SpamKeywordChecking"},
            {SCANMODULE.VIRUSSCANNINGENGINE_AGENT, "Virusscanningengine"},
            {SCANMODULE.ANTISPOOFING, "Antispoofing"},
            {SCANMODULE.PERSONALBLOCKLIST, "Personalblocklist"},
            {SCANMODULE.PERSONALWHITELIST, "Personalwhitelist"},
            {SCANMODULE.IPBLOCKLIST, "Ipblocklist"}, 
            {SCANMODULE.LANGUAGEDETECTION_ENGINE_AGENT, "Languagedetection"},
        };

        /// <summary>
        /// Only these modules get per-module counters at install time, and each must have a Map
        /// entry. Modules listed only in Map have no such counters in the category.
        /// </summary>
        internal static ReadOnlyCollection<SCANMODULE> AntispamModules = 
            new ReadOnlyCollection<SCANMODULE>(new[]
            {
                SCANMODULE.SPAMRAZER_AGENT, SCANMODULE.PHISHING_AGENT, SCANMODULE.DIRHARVESTING_AGENT,
                SCANMODULE.EMAILBLOCKLIST_AGENT, SCANMODULE.IPDNSBLOCKLIST_AGENT, SCANMODULE.URIDNSBLOCKLIST_AGENT,
                SCANMODULE.SPF_AGENT, SCANMODULE.GREYLIST_AGENT, SCANMODULE.HEADERCHECK_AGENT, SCANMODULE.BAYESIAN_AGENT,
                SCANMODULE.WHITELIST_AGENT, SCANMODULE.NEW_SENDERS, SCANMODULE.SPAMKEYWORDCHECK_AGENT,
                SCANMODULE.ANTISPOOFING, SCANMODULE.PERSONALBLOCKLIST, SCANMODULE.PERSONALWHITELIST,
                SCANMODULE.IPBLOCKLIST, SCANMODULE.LANGUAGEDETECTION_ENGINE_AGENT
            });
    }
}
