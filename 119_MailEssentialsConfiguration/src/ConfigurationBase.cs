using System;
using System.Data.OleDb;
using MailEssentials.Configuration.Sections;
using MailEssentials.Logger;

namespace MailEssentials.Configuration {
  public abstract class ConfigurationBase : IConfiguration, IDisposable {
    /// <summary>
    /// Releases all resources used by this object
    /// </summary>
    public abstract void Dispose();

    /// <summary>
    /// Gets an open connection to the MES Malware configuration database
    /// </summary>
    /// <returns>An open database connection</returns>
    public abstract OleDbConnection GetMalwareConfDb();

    /// <summary>
    /// Gets an open connection to the MES Antispam configuration database
    /// </summary>
    /// <returns>An open database connection</returns>
    public abstract OleDbConnection GetAntispamConfDb();

    /// <summary>
    /// Gets an open connection to the MES Reporting database
    /// </summary>
    /// <returns>An open database connection</returns>
    public virtual OleDbConnection GetDleDb() {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Gets a shared instance of <code>ILogger</code>, most likely the ModLogger.
    /// </summary>
    /// <remarks>
    /// This instance is to be shared between Antispam, Configuration and Reporting logging
    /// </remarks>
    /// <returns>An initialized <code>ILogger</code> (presumably ModLogger)</returns>
    public abstract ILogger GetLogger();

    /// <summary>
    /// Proxy server settings (hosts and such) for Spamrazer and LANDETRO MailSecurity definition updates
    /// </summary>
    /// <returns>the instance of the proxy settings class.</returns>
    public abstract ProxySettingsBase GetMalwareProxySettings();


    /// <summary>
    /// Gets the FeatureState, to use to check if any features are enabled or disabled
    /// </summary>
    public virtual FeatureState Features { get; private set; }

    /// <summary>
    /// Gets or sets the administrator e-mail address.
    /// </summary>
    /// <value>The administrator email.</value>
    public virtual string AdministratorEmail { get; set; }

    /// <summary>
    /// Gets or sets the serialkey.
    /// </summary>
    /// <value>The serial key.</value>
    public virtual string SerialKey { get; set; }

    /// <summary>
    /// Gets or sets the user interface mode.
    /// </summary>
    /// <value>The user interface mode.</value>
    public virtual MailEssentialsUiMode UserInterfaceMode { get; set; }

    /// <summary>
    /// Exchange environment information
    /// </summary>
    public virtual ExchangeEnvironmentInfo ExchangeEnvironment { get; private set; }

    /// <summary>
    /// Gets the local domains configuration settings.
    /// </summary>
    /// <value>The local domains configuration settings.</value>
    public virtual LocalDomainsBase LocalDomains { get; private set; }


    /// <summary>
    /// Gets the proxy settings.
    /// </summary>
    /// <value>The proxy settings.</value>
    public virtual ProxySettingsBase ProxySettings { get; private set; }
    /// <summary>
    /// Gets the profile settings used for auto updating database files from the internet.
    /// </summary>
    /// <value>The auto update profiles.</value>
    public virtual AutoUpdateProfiles AutoUpdateProfiles { get; private set; }
    /// <summary>
    /// Reporting automatic purge settigns
    /// </summary>
    public virtual ReportingAutoPurgeSettings ReportingAutoPurge { get; private set; }
    /// <summary>
    /// Greylisting settings
    /// </summary>
    public virtual GreylistingSettings Greylisting { get; private set; }
    /// <summary>
    /// Bayesian settings
    /// </summary>
    public virtual BayesianSettings Bayesian { get; private set; }
    /// <summary>
    /// Keyword Filtering settings
    /// </summary>
    public virtual KeywordFilteringSettings KeywordFiltering { get; private set; }
    /// <summary>
    /// Attachment Filtering settings
    /// </summary>
    public virtual AttachmentFilteringSettings AttachmentFiltering { get; private set; }
    /// <summary>
    /// Advanced Content Filtering settings
    /// </summary>
    public virtual AdvancedContentFilteringSettings AdvancedContentFiltering { get; private set; }
    /// <summary>
    /// Spamrazer SPF settings
    /// </summary>
    public virtual SpamrazerSpfSettings SpamRazerSpf { get; private set; }
    /// <summary>
    /// Sender Policy Framework settings
    /// </summary>
    public virtual LegacySpfSettings SenderPolicyFramework { get; private set; }
    /// <summary>
    /// IP DNS Blocklist settings
    /// </summary>
    public virtual DnsblSettings IpDnsBlocklist { get; private set; }
    /// <summary>
    /// IP Whitelist settings
    /// </summary>
    public virtual IpWhitelistSettings IpWhitelist { get; private set; }
    /// <summary>
    /// Email Address Whitelist settings
    /// </summary>
    public virtual EmailAddressFilterSettings EmailAddressWhitelist { get; private set; }
    /// <summary>
    /// Email Address Blocklist settings
    /// </summary>
    public virtual EmailAddressFilterSettings EmailAddressBlocklist { get; private set; }
    /// <summary>
    /// Spoofing settings
    /// </summary>
    public virtual AntispoofingSettings Antispoofing { get; private set; }
    /// <summary>
    /// Spam Keyword Checking settings
    /// </summary>
    public virtual SpamKeyCheckSettings SpamKeywordChecking { get; private set; }
    /// <summary>
    /// Keyword Whitelist settings
    /// </summary>
    public virtual KeywordWhitelistSettings GlobalKeywordWhitelist { get; private set; }
    /// <summary>
    /// Email disclaimer settings
    /// </summary>
    public virtual DisclaimerSettings Disclaimers { get; private set; }
    /// <summary>
    /// Reporting settings
    /// </summary>
    public virtual ReportingSettings Reporting { get; private set; }
    /// <summary>
    /// Antispam action settings
    /// </summary>
    public virtual AntispamActionSettingsCollection AntispamAction { get; private set; }
    /// <summary>
    /// Charset filtering (to block messages using filtered out charsets) settings
    /// </summary>
    public virtual CharsetFilteringSettings CharsetFiltering { get; private set; }
    /// <summary>
    /// SURBL scanning settings
    /// </summary>
    public virtual SurblSettings SurblSettings { get; private set; }
    /// <summary>
    /// Gets the collection of all defined SURBL providers
    /// </summary>
    public virtual ConfigurationElementCollection<SurblProvider> SurblProviders { get; private set; }
  }
}
