using System.Data;
using System.Data.OleDb;
using MailEssentials.Configuration.Sections;
using MailEssentials.Logger;

namespace MailEssentials.Configuration {

  /// <summary>
  /// MailEssentialsConfiguration instance is used to store access to both configuration databases, update and save settings.
  /// </summary>
  /// <remarks>
  /// Create an instance of this class to use throughout your code. Settings in this object automatically 
  /// updates the database so the changes are saved.
  /// </remarks>
  public class MailEssentialsConfiguration : ConfigurationBase {
    /// <summary>
    /// Instance is the same as <see cref="GetLogger"/>
    /// </summary>
    private readonly ILogger _log;
    private readonly OleDbConnection _antispamDb;
    private readonly OleDbConnection _dleDb;
    private readonly OleDbConnection _emailSecurityDb;

    /// <summary>
    /// Creates an instance of MailEssentialsConfiguration using the given OleDbConnections
    /// Database should already be created and default records needs to be inserted already.
    /// </summary>
    /// <param name="antispamDb">
    /// Database connection to the antispam.mdb file in the MailEssentials installation directory
    /// </param>
    /// <param name="emailSecurityDb">
    /// Database connection to the EmailSecurity.mdb file in the MailEssentials installation directory
    /// </param>
    /// <param name="dleDb">
    /// Database connection to the data.mdb file in the MailEssentials UI directory.
    /// </param>
    internal MailEssentialsConfiguration(OleDbConnection antispamDb, OleDbConnection emailSecurityDb, OleDbConnection dleDb) {
      _log = LogManager.GetLogger("Configuration");

      _antispamDb = antispamDb;
      _emailSecurityDb = emailSecurityDb;
      _dleDb = dleDb;

      if (_antispamDb.State != ConnectionState.Open) {
        _antispamDb.Open();
      }
      if (_emailSecurityDb.State != ConnectionState.Open) {
        _emailSecurityDb.Open();
      }
      if (_dleDb.State != ConnectionState.Open) {
        _dleDb.Open();
      }

      _featureState = new FeatureState(this);
    }

    /// <summary>
    /// Closes the database connections
    /// </summary>
    public override void Dispose() {
      _antispamDb.Close();
      _antispamDb.Dispose();

      _emailSecurityDb.Close();
      _emailSecurityDb.Dispose();

      _dleDb.Close();
      _dleDb.Dispose();
    }

    #region Backing fields of branches

    private MailEssentials.Configuration.Sections.ProxySettings               _proxySettings;
    private MailEssentials.Configuration.Sections.AutoUpdateProfiles          _autoUpdateProfiles;
    private MailEssentials.Configuration.Sections.ReportingAutoPurgeSettings  _repAutoPurge;
    private MailEssentials.Configuration.Sections.GreylistingSettings         _greylistingSettings;
    private MailEssentials.Configuration.Sections.BayesianSettings            _bayesianSettings;
    private MailEssentials.Configuration.Sections.KeywordFilteringSettings    _keywordFilteringSettings;
    // ReSharper disable InconsistentNaming
    private readonly FeatureState _featureState;
    // ReSharper restore InconsistentNaming
    private MailEssentials.Configuration.Sections.SpamrazerSpfSettings        _spamRazerSpfSettings;
    private MailEssentials.Configuration.Sections.LegacySpfSettings           _legacySpfSettings;
    private MailEssentials.Configuration.Sections.DnsblSettings               _dnsblSettings;
    private MailEssentials.Configuration.Sections.IpWhitelistSettings         _ipwhitelistSettings;
    private MailEssentials.Configuration.Sections.EmailAddressFilterSettings  _emailAddressWhitelistSettings;
    private MailEssentials.Configuration.Sections.EmailAddressFilterSettings  _emailAddressBlocklist;
    private MailEssentials.Configuration.Sections.SpamKeyCheckSettings        _spamKeywordChecking;
    private MailEssentials.Configuration.Sections.KeywordWhitelistSettings    _globalKeywordChecking;
    private MailEssentials.Configuration.Sections.AdvancedContentFilteringSettings _advancedContentFilteringSettings;
    private MailEssentials.Configuration.Sections.AttachmentFilteringSettings _attachmentFilteringSettings;

    private MailEssentials.Configuration.Sections.DisclaimerSettings _disclaimers;
    private MailEssentials.Configuration.Sections.ReportingSettings _reportingSettings;
    private MailEssentials.Configuration.Sections.AntispamActionSettingsCollection _antispamActions;
    private MailEssentials.Configuration.Sections.CharsetFilteringSettings _charsetFiltering;
    private MailEssentials.Configuration.Sections.SurblSettings _surblSettings;
    #endregion
    private ConfigurationElementCollection<SurblProvider> _surblProviders;

    public override ConfigurationElementCollection<SurblProvider> SurblProviders {
      get { return _surblProviders ?? (_surblProviders = ElementQueryHelper.Initialize<ConfigurationElementCollection<SurblProvider>>(this)); }
    }

    private MailEssentials.Configuration.Sections.AntispoofingSettings _antispoofingSettings;

    public override AntispoofingSettings Antispoofing {
      get { return _antispoofingSettings ?? (_antispoofingSettings = ElementQueryHelper.Initialize<AntispoofingSettings>(this)); }
    }

    public override SurblSettings SurblSettings {
      get { return _surblSettings ?? (_surblSettings = ElementQueryHelper.Initialize<SurblSettings>(this)); }
    }

    public override CharsetFilteringSettings CharsetFiltering {
      get { return _charsetFiltering ?? (_charsetFiltering = new CharsetFilteringSettings(this)); }
    }

    public override AntispamActionSettingsCollection AntispamAction {
      get { return _antispamActions ?? (_antispamActions = new AntispamActionSettingsCollection(this)); }
    }

    public override ReportingSettings Reporting {
      get { return _reportingSettings ?? (_reportingSettings = new ReportingSettings(this)); }
    }

    /// <summary>
    /// Gets an open connection to the MES Reporting database
    /// </summary>
    /// <returns>An open database connection</returns>
    public override OleDbConnection GetDleDb() {
      return _dleDb;
    }

    public override DisclaimerSettings Disclaimers {
      get { return _disclaimers ?? (_disclaimers = new DisclaimerSettings(this)); }
    }

    public override KeywordWhitelistSettings GlobalKeywordWhitelist {
      get {
        if (_globalKeywordChecking == null) {
          _globalKeywordChecking = new KeywordWhitelistSettings(this);
          _globalKeywordChecking.Refresh();
        }
        return _globalKeywordChecking;
      }
    }

    public override AdvancedContentFilteringSettings AdvancedContentFiltering {
      get { return _advancedContentFilteringSettings ?? (_advancedContentFilteringSettings = new AdvancedContentFilteringSettings(this)); }
    }

    public override AttachmentFilteringSettings AttachmentFiltering {
      get { return _attachmentFilteringSettings ?? (_attachmentFilteringSettings = new AttachmentFilteringSettings(this)); }
    }

    public override EmailAddressFilterSettings EmailAddressBlocklist {
      get { return _emailAddressBlocklist ?? (_emailAddressBlocklist = new EmailAddressBlacklistSettings(this)); }
    }

    /// <summary>
    /// Gets/sets the admin email
    /// </summary>
    /// <returns>Admin email address (If getting: reads the general email address from where MailSecurity is also reading the general email address)</returns>
    public override string AdministratorEmail {
      get {
        using (var cmd = _emailSecurityDb.CreateCommand()) {
          cmd.CommandText = "SELECT [manageremail] FROM [tb_general] WHERE [id]='<General>'";
          using (var reader = cmd.ExecuteReader()) {
            if (reader != null && reader.Read()) {
              _log.Info("Loaded administrator email");
              return (string)reader["manageremail"];
            }
          }
        }
        return string.Empty;
      }
      set {
        _log.Info("Setting Administrator email address ...");
        using (var cmd = _emailSecurityDb.CreateCommand()) {
          cmd.CommandText = "UPDATE [tb_general] SET [manageremail]=@p1 WHERE [id]='<General>'";
          cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = value;
          if (cmd.ExecuteNonQuery() >= 1) {
            _log.Info("Administrator email saved into ES config db");
          }
        }
        using (var cmd = _antispamDb.CreateCommand()) {
          cmd.CommandText = "UPDATE [administrator] SET [object_id]=@p1";
          cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = value;
          if (cmd.ExecuteNonQuery() >= 1) {
            _log.Info("Administrator email saved into AS config db");
          }
        }
        _log.Info("Setting Administrator email address ... done");
      }
    }

    /// <summary>
    /// Gets or sets the serial number
    /// </summary>
    /// <value>The serial number</value>
    public override string SerialKey {
      get {
        using (var cmd = _emailSecurityDb.CreateCommand()) {
          cmd.CommandText = "SELECT [serial] FROM [tb_general] WHERE [id]='<General>'";
          using (var reader = cmd.ExecuteReader()) {
            if (reader != null && reader.Read()) {
              _log.Info("Loaded product serial number");
              return (string)reader["serial"];
            }
          }
        }
        return string.Empty;
      }
      set {
        _log.Info("Saving license key ...");
        using (var cmd = _emailSecurityDb.CreateCommand()) {
          cmd.CommandText = "UPDATE [tb_general] SET [serial]=@p1 WHERE [id]='<General>'";
          cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = value;
          if (cmd.ExecuteNonQuery() >= 1) {
            _log.Info("Licensekey saved into ES config db");
          }
        }
        using (var cmd = _antispamDb.CreateCommand()) {
          cmd.CommandText = "UPDATE [registration] SET [serial_number]=@p1";
          cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = value;
          if (cmd.ExecuteNonQuery() >= 1) {
            _log.Info("Licensekey saved into AS config db");
          }
        }
        _log.Info("Saving license key ... done");
      }
    }

    /// <summary>
    /// Gets Exchange version
    /// </summary>
    public override ExchangeEnvironmentInfo ExchangeEnvironment {
      get { return new ExchangeEnvironmentInfo(this); }
    }

    /// <summary>
    /// Gets the local domains configuration settings.
    /// </summary>
    /// <value>The local domains configuration settings.</value>
    public override LocalDomainsBase LocalDomains {
      get {
        var newObj = new LocalDomainsSettings(this);

        return newObj;
      }
    }

    /// <summary>
    /// Gets the proxy settings.
    /// </summary>
    /// <value>The proxy settings.</value>
    public override ProxySettingsBase ProxySettings {
      get { return _proxySettings ?? (_proxySettings = new ProxySettings(this)); }
    }

    /// <summary>
    /// Gets the profile settings used for auto updating database files from the internet.
    /// </summary>
    /// <value>The auto update profiles.</value>
    public override AutoUpdateProfiles AutoUpdateProfiles {
      get { return _autoUpdateProfiles ?? (_autoUpdateProfiles = new AutoUpdateProfiles(this)); }
    }

    /// <summary>
    /// Reporting automatic purge settings
    /// </summary>
    public override ReportingAutoPurgeSettings ReportingAutoPurge {
      get { return _repAutoPurge ?? (_repAutoPurge = new ReportingAutoPurgeSettings(this)); }
    }

    /// <summary>
    /// Gets a new instance of the malware definition update proxy settings
    /// </summary>
    /// <returns>the instance of the proxy settings class.</returns>
    public override ProxySettingsBase GetMalwareProxySettings() {
      return new MailSecurityProxySettings(this);
    }

    /// <summary>
    /// Greylisting settings
    /// </summary>
    public override GreylistingSettings Greylisting {
      get { return _greylistingSettings ?? (_greylistingSettings = new GreylistingSettings(this)); }
    }

    /// <summary>
    /// Bayesian analysis settings
    /// </summary>
    public override BayesianSettings Bayesian {
      get { return _bayesianSettings ?? (_bayesianSettings = new BayesianSettings(this)); }
    }

    /// <summary>
    /// Keyword filltering settings
    /// </summary>
    public override KeywordFilteringSettings KeywordFiltering {
      get { return _keywordFilteringSettings ?? (_keywordFilteringSettings = new KeywordFilteringSettings(this)); }
    }

    public override SpamrazerSpfSettings SpamRazerSpf {
      get { return _spamRazerSpfSettings ?? (_spamRazerSpfSettings = new SpamrazerSpfSettings(this)); }
    }

    public override LegacySpfSettings SenderPolicyFramework {
      get { return _legacySpfSettings ?? (_legacySpfSettings = new LegacySpfSettings(this)); }
    }

    public override DnsblSettings IpDnsBlocklist {
      get { return _dnsblSettings ?? (_dnsblSettings = new DnsblSettings(this)); }
    }

    public override IpWhitelistSettings IpWhitelist {
      get { return _ipwhitelistSettings ?? (_ipwhitelistSettings = new IpWhitelistSettings(this)); }
    }

    /// <summary>
    /// Gets/Sets the MailEssentials user interface mode (IIS hosted or standalone)
    /// </summary>
    public override MailEssentialsUiMode UserInterfaceMode {
      get {
        using (var cmd = _emailSecurityDb.CreateCommand()) {
          cmd.CommandText = "SELECT [uimode] FROM [tb_general] WHERE [id]='<General>'";
          using (var reader = cmd.ExecuteReader()) {
            if (reader != null && reader.Read()) {
              _log.Info("Loaded MES user interface mode");
              return (MailEssentialsUiMode)reader["uimode"];
            }
          }
        }
        return MailEssentialsUiMode.IISHosted;
      }
      set {
        _log.Info("Saving user interface mode ...");
        using (var cmd = _emailSecurityDb.CreateCommand()) {
          cmd.CommandText = "UPDATE [tb_general] SET [uimode]=@p1 WHERE [id]='<General>'";
          cmd.Parameters.Add("@p1", OleDbType.Integer).Value = (int)value;
          if (cmd.ExecuteNonQuery() > 0) {
            _log.Info("Saving user interface mode ... ok");
          } else {
            _log.Info("Saving user interface mode ... zero records updated");
          }
        }
      }
    }

    /// <summary>
    /// Gets an open connection to the MES Malware configuration database
    /// </summary>
    /// <returns>An open database connection</returns>
    public override OleDbConnection GetMalwareConfDb() {
      return _emailSecurityDb;
    }

    /// <summary>
    /// Gets an open connection to the MES Antispam configuration database
    /// </summary>
    /// <returns>An open database connection</returns>
    public override OleDbConnection GetAntispamConfDb() {
      return _antispamDb;
    }

    /// <summary>
    /// Gets a shared instance of <code>ILogger</code>, most likely the ModLogger.
    /// </summary>
    /// <remarks>
    /// This instance is to be shared between Antispam, Configuration and Reporting logging
    /// </remarks>
    /// <returns>An initialized <code>ILogger</code> (presumably ModLogger)</returns>
    public override ILogger GetLogger() {
      return _log;
    }

    /// <summary>
    /// Gets the FeatureState, to use to check if any features are enabled or disabled
    /// </summary>
    public override FeatureState Features {
      get { return _featureState; }
    }

    public override EmailAddressFilterSettings EmailAddressWhitelist {
      get { return _emailAddressWhitelistSettings ?? (_emailAddressWhitelistSettings = new EmailAddressWhitelistSettings(this)); }
    }

    public override SpamKeyCheckSettings SpamKeywordChecking {
      get {
        if (_spamKeywordChecking == null) {
          _spamKeywordChecking = new SpamKeyCheckSettings(this);
          _spamKeywordChecking.Refresh();
        }
        return _spamKeywordChecking;
      }
    }
  }
}
