/*
 * Declares one disposable contract through which callers reach the three OLE DB connections, the
 * logger, the feature switches and every configuration section. Sections are built with this
 * interface and call back into it for their connections. For example, LocalDomainsSettings writes
 * to both the antispam and the malware databases, ProxySettings uses GetAntispamConfDb and
 * MailSecurityProxySettings uses GetMalwareConfDb.
 */
using System;
using System.Data.OleDb;
using System.Collections.Concurrent;
using MailEssentials.Logger;
using MailEssentials.Configuration.Sections;

namespace MailEssentials.Configuration
{
    /// <summary>Abstract and interfaces to get a configuration from any source.</summary>
    public interface IConfiguration : IDisposable
    {
        /// <summary>
        /// MailSecurityProxySettings reads and writes tb_autoupdate through this connection, and
        /// LocalDomainsSettings clears tb_general_localdomain with it.
        /// </summary>
        OleDbConnection GetMalwareConfDb();

        /// <summary>
        /// ProxySettings, LocalDomainsSettings and the spam keyword conditions all run their SQL on
        /// this connection.
        /// </summary>
        OleDbConnection GetAntispamConfDb();

        OleDbConnection GetDleDb();

        ILogger GetLogger();

        /// <summary>Gets an object holding all features state (enabled/disabled).</summary>
        FeatureState Features { get; }

        /// <summary>Gets/sets the administrator's email address.</summary>
        string AdministratorEmail { get; set; }

        /// <summary>Gets or sets the serial key.</summary>
        string SerialKey { get; set; }

        MailEssentialsUiMode UserInterfaceMode { get; set; }

        ExchangeEnvironmentInfo ExchangeEnvironment { get; }

        LocalDomainsBase LocalDomains { get; }

        ProxySettingsBase ProxySettings { get; }

        /// <summary>
        /// Returned as ProxySettingsBase, the same type as ProxySettings, so both proxies share one
        /// lazy loading and write-through code path and differ only in table, row and columns.
        /// </summary>
        ProxySettingsBase GetMalwareProxySettings();

        AutoUpdateProfiles AutoUpdateProfiles { get; }

        ReportingAutoPurgeSettings ReportingAutoPurge { get; }

        GreylistingSettings Greylisting { get; }

        BayesianSettings Bayesian { get; }

        KeywordFilteringSettings KeywordFiltering { get; }

        AttachmentFilteringSettings AttachmentFiltering { get; }

        AdvancedContentFilteringSettings AdvancedContentFiltering { get; }

        SpamrazerSpfSettings SpamRazerSpf { get; }

        LegacySpfSettings SenderPolicyFramework { get; }

        DnsblSettings IpDnsBlocklist { get; }

        IpWhitelistSettings IpWhitelist { get; }

        EmailAddressFilterSettings EmailAddressWhitelist { get; }

        EmailAddressFilterSettings EmailAddressBlocklist { get; }

        AntispoofingSettings Antispoofing { get; }

        SpamKeyCheckSettings SpamKeywordChecking { get; }

        KeywordWhitelistSettings GlobalKeywordWhitelist { get; }

        DisclaimerSettings Disclaimers { get; }

        ReportingSettings Reporting { get; }

        AntispamActionSettingsCollection AntispamAction { get; }

        CharsetFilteringSettings CharsetFiltering { get; }

        SurblSettings SurblSettings { get; }

        /// <summary>
        /// A generic collection of SurblProvider elements, exposed beside the SurblSettings section
        /// rather than inside it.
        /// </summary>
        ConfigurationElementCollection<SurblProvider> SurblProviders { get; }
    }
}
