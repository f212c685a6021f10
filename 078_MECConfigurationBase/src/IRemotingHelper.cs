using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using System;
using MEC.Configuration.Base.HtmlSanitizer;
using System.ServiceModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// Configuration service interface
    /// </summary>
    public interface IRemotingHelper
    {
        double GetMultiNodeProtocolVersion();

        void UpdateHtmlSanitizer(HtmlSanitizerObj data);

        /// <summary>
        /// Gets the role specified for a given user
        /// </summary>
        Roles GetUserRoles(string sid);

        T GetLicenseProperty<T>(LicenseProperty property);

        /// <summary>
        /// Gets a list of email addresses, words to check from the content check used for checking the email body
        /// </summary>
        /// <param name="parentId">The rule id</param>
        List<string> GetContentCheckBodyList(string parentId);

        /// <summary>
        /// Gets a list of email addresses, words to check from the content check used for checking the email subject
        /// </summary>
        /// <param name="parentId">The rule id</param>
        List<string> GetContentCheckSubjectList(string parentId);
        /// <summary>
        /// Runs the EWS connection test user method against the relevant credentials
        /// </summary>
        /// <param name="isAutoDiscovery">Whether auto discovery is used or not</param>
        /// <param name="url">The URL where the EWS is situated</param>
        /// <returns>An instance of <see cref="EWS_TEST_STATUS"/></returns>
        ExInfoStore.EWS_TEST_STATUS EWSTestUser(bool isAutoDiscovery, string url);

        /// <summary>
        /// Gets and sets the status of the EWS scanning process
        /// </summary>
        ExInfoStore.PROCESS_SCAN_STATUS EWSScanStatus { get; set; }

        /// <summary>
        /// Gets and sets the mailboxes currently being scanned
        /// </summary>
        List<string> EWSScanningMailboxes { get; set; }

        /// <summary>
        /// Gets from the configuration file the username to be considered an administrator
        /// </summary>
        /// <returns>The exchange administrator's username</returns>
        string GetExchangeUsername();

        /// <summary>
        /// Sets the Activer Directory settings - DN Base, user name and password to be used to connect to the active directory
        /// </summary>
        /// <param name="settings">An instance of <see cref="ADSettings"/></param>
        void SetADSettings(ADSettings settings);

        /// <summary>
        /// Gets the Active Directory settings
        /// </summary>
        /// <returns>An instance of <see cref="ADSettings"/></returns>
        ADSettings GetADSettings();

        // ME version & license info
        bool GlobalIsNewVersion { get; }
        Release GlobalLatestVersion { get; }

        /// <summary>
        /// Returns the product's Quarantine folder's path (set in the configuration file and configurable only at install time)
        /// </summary>
        string EmailSecurityFolder { get; }
        string EmailSecurityDataFolder { get; }


        SharedSettingsObj GetSharedSettingsInfo();

        /// <summary>
        /// Stores the patch settings (enabled state and timings) in the configuration file
        /// </summary>
        /// <param name="settings">An instance of <see cref="PatchSettings"/></param>
        void SetPatchSettings(PatchSettings settings);

        /// <summary>
        /// Retrieves the patch settings (enabled state and timings) from the configuration file
        /// </summary>
        /// <returns>An instance of <see cref="PatchSettings"/></returns>
        PatchSettings GetPatchSettings();

        /// <summary>
        /// Gets the type of installation (ME, MSEC, etc)
        /// </summary>
        /// <returns>An enum of with the installation type</returns>
        InstallType GetInstallTypeEnum();

        /// <summary>
        /// When the Certificate Authority operations are requested, this removes a given digital certificate from the CA
        /// </summary>
        void RemoveCertificate(string findValue = "LANDETROMailEssentials",
            X509FindType type = X509FindType.FindBySubjectName,
            StoreName storeName = StoreName.My,
            StoreLocation location = StoreLocation.LocalMachine);

        /// <summary>
        /// Gets the digital certificates matching the given find value
        /// </summary>
        List<X509Certificate2> GetCertificates(string subjectName = "LANDETROMailEssentials",
            X509FindType type = X509FindType.FindBySubjectName,
            StoreName storeName = StoreName.My,
            StoreLocation location = StoreLocation.LocalMachine);

        /// <summary>
        /// When the Certificate Authority operations are requested, this will create a new digital certificate
        /// </summary>
        /// <param name="preDefinedCertificate">If not null, this digital certificate will be the one used to authenticate the operations</param>
        /// <param name="findValue">The find property of the digital certificate, set to the product's friendly name by default</param>
        /// <param name="type">The certificate find type, set to use the subject name method by default</param>
        /// <param name="storeName">The store holding the certificate, set to the "My" store by default</param>
        /// <param name="location">The certificate's location, set to the local machine by default</param>
        /// <param name="isRemoveIfExist">Boolean determining whether the existing certificate with the same friendly name should be removed or not</param>
        /// <returns>A .NET native representation of a <see cref="X509Certificate2"/></returns>
        X509Certificate2 CreateCertificate(X509Certificate2 preDefinedCertificate = null,
                                                  string findValue = "LANDETROMailEssentials",
                                                  X509FindType type = X509FindType.FindBySubjectName,
                                                  StoreName storeName = StoreName.My,
                                                  StoreLocation location = StoreLocation.LocalMachine,
                                                  bool isRemoveIfExist = true);

        /// <summary>
        /// Gets the certificate authority's digital certificate
        /// </summary>
        X509Certificate2 GetCertificate(string subjectName = "LANDETROMailEssentials");

        /// <summary>
        /// Tests the communication between the master ME and the cluster node
        /// </summary>
        /// <param name="url">The URL where the slave ME resides</param>
        /// <param name="username">The username required to authenticate with the slave ME</param>
        /// <param name="password">The password required to authenticate with the slave ME</param>
        /// <param name="configPort">The TCP port used to contact the slave ME's multi-node services</param>
        /// <param name="quarPort">The UDP port used to contact the slave ME's quarantine and reporting services</param>
        /// <param name="isTransferToHost">Boolean determining whether the Quarantine and Reporting Services should be transfered or not</param>
        bool TestSlaveSettings(string url, string username, string password, string configPort, string quarPort, bool isTransferToHost);
        /// <summary>
        /// Tests the communication with the a slave ME
        /// </summary>
        /// <param name="quarHost">The host holding the slave ME address or name</param>
        /// <param name="port">The UDP port used to contact the slave ME's quarantine and reporting services</param>
        /// <param name="username">The username required to authenticate with the slave ME</param>
        /// <param name="password">The password required to authenticate with the slave ME</param>
        /// <param name="configurationPort">The TCP port used to contact the slave ME's multi-node services</param>
        bool TestMasterSettings(bool networkHasQuarHost, string quarHost, string port, string username, string password, string configurationPort);

        /// <summary>
        /// Boolean determining whether the Reporting and Configuration connections are alive
        /// </summary>
        bool IsConfigurationConnectionAlive { get; set; }

        /// <summary>
        /// Boolean determining whether the Reporting and Quarantine Connections are alive
        /// </summary>
        bool IsQuarAndReportingConnectionAlive { get; set; }
        /// <summary>
        /// Tests whether a given address is the same as another one
        /// This is useful to determine whether a given slave ME is the same as the ME Master or another node
        /// </summary>
        /// <param name="hostNameOrAddressA">The first host address or name</param>
        /// <param name="hostNameOrAddressB">The second host address or name</param>
        /// <returns>True if the addresses are the same, false otherwise</returns>
        bool IsMachinesTheSame(string hostNameOrAddressA, string hostNameOrAddressB);

        /// <summary>
        /// Boolean determining whether a Quarantine host has already been added
        /// </summary>
        bool IsQuarantineHostAlreadyExist();

        /// <summary>
        /// Boolean determining whether a Reporting host has already been added
        /// </summary>
        bool IsReportingHostAlreadyExist();

        /// <summary>
        /// Gets the multi-node setup that applies to the Master ME
        /// </summary>
        /// <returns>An instance of <see cref="CentralizationObj"/></returns>
        CentralizationObj GetMasterCentralizationSettings();
        // multi-node
        bool IsLocalMachine(string hostNameOrAddress);
        bool IsTCPPortAvailable(int port);
        DateTime? GetCentralizationLastModified();
        LanguageDetectionObj GetLanguageDetectionInfo();
        void SetLanguageDetectionInfo(LanguageDetectionObj languageDetection);
        List<ListServerSubcriber> GetAllSubscribersFromDBSettings(ListServerDBSettings settings);
        void SetCentralizationSettings(CentralizationObj quarHost, bool isSkipCallsToMaster = false);
        CentralizationObj GetCentralizationSettings();
        List<string> LoadTablesInListServerDB(ListServerDBSettings dbSettings);
        string GetEmailFromUserId(string objectguid);
        List<EventLogConfig> GetEventLogs();
        List<EventLogConfig> GetAllEventLogs();
        List<ListServerSubcriber> GetListServerSubscribers(ListServerDBSettings settings);
        string MEProductFolder
        {
            get;
        }

        bool IsAntiSpamEnabled();

        void DownloadPOP();
        ThirdPartyLicenseListObj Get3rdPartyLicensingInfo();

        OutlookPluginStats GetOutlookPluginStats();

        /// <summary>
        /// Prepares the given incrementer to eventually count the number of Outlook clients connecting to ME
        /// </summary>
        /// <param name="incrementer">Incrementer to count Outlook clients</param>
        /// <returns>True if successfully incremented, false otherwise.</returns>
        bool IncrementCount(ClientAccessCountIncrementer incrementer);

        /// <summary>
        /// Saves the data about Outlook plugin usage - installed operating system, bitness and Outlook version
        /// </summary>
        /// <param name="os">Installed operating system</param>
        /// <param name="outlookBitness">Outlook bitness</param>
        /// <param name="outlookVersion">Outlook version</param>
        ClientAccessResult SaveEnvironmentData(string os, string outlookBitness, string outlookVersion);

        IPBlocklistObj GetIPBlocklistInfo();

        void SetIPBlocklistInfo(IPBlocklistObj ipBlocklist);

        List<string> GetDialupList();


        //2E
        POP2ExchangeObj GetPOP2ExchangeInfo();
        void SetPOP2ExchangeInfo(POP2ExchangeObj pop2ExchangeInfo, bool isRestartService);
        bool IsTestAccessDatabaseSuccessful(string path);
        bool IsTestSQLDatabaseSuccessful(string server, string database, string user, string password);
        bool CreateListServerAccessDatabase(ListServerObj listServer);
        bool CreateListServerSQLServerDatabase(ListServerObj listServer);
        bool IsSQLServerExist(string server, string database, string user, string password);
        void DeleteListServerInfo(string id);
        string SetListServerInfo(ListServerObj listServerInfo, bool isNew);
        ListServerObj GetListServerInfo(string id);
        List<ListServerObj> GetListServerList();



        List<string> GetTemplates();


        //Mail Monitoring
        List<MailMonitoringObj> GetMailMonitoringList();
        void SetMailMonitoringList(List<MailMonitoringObj> mailMonitoringList);
        MailMonitoringObj GetMailMonitoringInfo(int id);
        int SetMailMonitoringInfo(MailMonitoringObj mailMonitoringInfo, bool isNew);
        void DeleteMailMonitoringInfo(int id);

        // Auto Reply
        AutoRepliesObj GetAutoReplyList();
        void SetAutoReplyList(AutoRepliesObj autoReplies);
        AutoReplyObj GetAutoReplyInfo(int id);
        int SetAutoReplyInfo(AutoReplyObj autoReplyInfo, bool isNew);
        void DeleteAutoReplyInfo(int id);

        // Disclaimers
        void SetDisclaimerList(List<DisclaimerObj> disclaimers);
        void DeleteDisclaimerInfo(int id);
        int SetDisclaimerInfo(DisclaimerObj disclaimerInfo, bool isNew);
        DisclaimerObj GetDisclaimerInfo(int id);
        List<DisclaimerObj> GetDisclaimerList();

        /// <summary>
        /// Gets the configurable settings in the Outlook plugin, from the XML file.
        /// </summary>
        /// <param name="user">User whose Outlook client configuration settings will be retrieved.</param>
        /// <returns>Configuration settings set by the user.</returns>
        OutlookPluginConfigurationSettings GetOutlookPluginConfigSettings(string user);

        int GetClientAccessContextValue();
        ClientAccessResult SaveOutlookPluginConfigSettings(OutlookPluginConfigurationSettings settings);
        string GetAntispamDataPath();
        void ExtractHAMTokens(string subject, string body, List<string> attachmentNames, List<long> attachmentSizes);
        void ExtractSpamTokens(string subject, string body, List<string> attachmentNames, List<long> attachmentSizes);
        void ExtractHAMTokens(byte[] streamArray);
        void ExtractSpamTokens(byte[] streamArray);

        object GetSpecificCache(string key);
        void AddOrUpdateSpecificCache(string key, object value);
        void RemoveSpecificCache(string key);
        SpamDigestObj GetSpamDigestInfo();
        void SetSpamDigestInfo(SpamDigestObj spamDigestInfo);
        bool IsUserListSourceChanged
        {
            get;
            set;
        }
        DashboardEmailStatsObj GetAllDashboardEmailStats();
        bool IsAuthenticate(string username, string password, bool isAD);
        string GetInstalledLanguage();
        void ChangeUserListSource(bool useAD);
        bool IsActiveDirectoryAvailable();
        bool IsJoinedToDomain();
        List<SpamContentCheckingConditionObj> GetSpamContentConditions(string category);
        void SetSpamContentCheckingInfo(SpamContentCheckingObj sccInfo);
        SpamContentCheckingObj GetSpamContentCheckingInfo();
        EmailLog GetEmailLog(int id);
        string GetMSECQuarantineStorePath();
        LicensingPageObj GetLicensePageInfo();
        void GetScanningGroupsInfo(ref ScanningGroupsManagerObj scanningGroups);
        void SetScanningGroupsInfo(ScanningGroupsManagerObj scanningGroups);
        void GetDashboardEmailStatsCachedTimes(out DateTime startTime, out DateTime endTime, REFRESH refreshRate);
        DashboardEmailStatsObj GetDashboardEmailStats(DateTime minimumDate, REFRESH refreshRate, bool isGetCached);
        void SetReportingEnabled(bool enabled);
        void StartService(string serviceName);
        ExchangeInfoObj GetExchangeInfo();
        bool IsThirdPartyVSAPIDLLRegistered();
        List<EngineUpdatesObj> GetASEngineUpdates();
        List<EngineUpdatesObj> GetVSEngineUpdates();
        LicensingObj GetLicenseWarnings();
        void UpdateBayesian();
        QuarantineSettingsObj SelectFromQuarantine();
        LicenseType GetLicenseType(string licenseKey);
        bool IsAntiPhishingAndSpamRazerLicensed();
        void SetFilterPriorityInfo(FilterPriorityObj filterPriority);
        FilterPriorityObj GetFilterPriorityInfo();
        BlocklistObj GetBlocklistInfo();
        void SetBlocklistInfo(BlocklistObj blocklist);
        void AddPerimeterSMTP(string server, string description);

        void UpdateSpamRazer();
        void UpdatePhishing();



        bool BitDefenderEnabled();
        void callHome(int checktype);
        void callHome(int checktype, string valueX);
        bool ChangeBindingStarter(int smtpinstance);
        int CheckNewBuild();
        bool CreateNewLogFile(string fName);
        string DecryptProxyString(string strDec);
        string DecryptMSECString(string strDec);
        void DeleteIPDNS(int id);
        void DeleteOldLogs(int recordsToDelete);
        void DeletePerimeterSMTP(int id, string server);
        void DeleteURIDNS(int id);
        string EncryptProxyString(string strEnc);
        string EncryptMSECString(string strEnc);
        ArrayList FindUser(string userStr, int dummy);
        ArrayList FindUsers();
        string SimpleEncrypt(string szData);
        string SimpleDecrypt(string szData);
        bool GetAdvancedRequests();
        bool GetBooleanDBValue(int value);
        string GetBuyWebAddress();
        string GetCallHomeWebAddress();
        ArrayList GetDatabases(string uid, string pw, string sqlsrv);
        DirectoryHarvestingObj GetDirectoryHarvestingInfo();
        DNSServerObj GetDNSInfo();
        ArrayList GetEmailExploits();
        string GetEngineInfo(string engineID, object csObj);
        string GetEvalExtendWebAddressPath();
        GenericActionsObj GetGlobalActionsInfo();
        GreylistObj GetGreylistInfo();
        HeaderCheckingObj GetHeaderCheckingInfo();
        string GetHtmlFromUrl(string url, bool isProxyAuthEnabled, string proxyUser, string proxyPassword, string proxyServer, int smtpPort);
        string GetInstallationGuid();
        string GetInstallType();
        int GetIntDBValue(bool value);

        List<SharedSettingsDomainsObj> GetSharedSettingsDomainList();
        void SetSharedSettingsInfo(SharedSettingsObj sharedSettings);
        void SetDomainDKIMSetting(MELocalDomain domainDKIM);
        void SetDomainDKIMEnabled(int domainId, bool enable);
        MELocalDomain GetDomainDKIMSetting(int domainId);
        List<MELocalDomain> GetDomainDKIMSettings();
        string GetDKIMKeysFolder();

        SenderPolicyFrameworkObj GetSenderPolicyInfo();
        void SetSenderPolicyInfo(SenderPolicyFrameworkObj senderPolicy);

        List<SenderPolicyExceptionObj> LoadSenderPolicyIPExceptionList();
        List<SenderPolicyExceptionObj> LoadSenderPolicyEmailExceptionList();


        BayesianAnalysisObj GetBayesianInfo();
        void SetBayesianInfo(BayesianAnalysisObj bayesian);

        IPDNSBlocklistObj GetIPDNSBlocklistInfo();
        string GetLicenseKey();
        ArrayList GetLocalUsers();
        void SetWhitelistInfo(WhitelistObj whitelist);
        WhitelistObj GetWhiteListInfo();
        bool GetWhiteListEnabledInfo();
        void SetSharedSerialNumber(string serial);
        AntiSpamLoggingObj GetLoggingInfo();
        string[] GetLogsListing();
        string GetMajorVers();
        string GetMEConfigConnString();

        Hashtable GetSmtpRelayConfig();
        void SetSmtpRelayConfig(Hashtable config, string user);
        /// <summary>
        /// Returns detailed SMTP configuration items with metadata (DisplayName, Description, Category) for admin UI display.
        /// </summary>
        List<Hashtable> GetSmtpRelayConfigDetailed();
        string GetDefaultSmtpIniPath();
        bool SmtpIniFileExists();
        Hashtable ImportSmtpConfigFromIni(string iniFilePath, string strategy);
        List<Hashtable> PreviewSmtpImport(string iniFilePath, string strategy);
        string GenerateSmtpIniFile(string targetPath);
        List<Hashtable> TestSmtpConfiguration();
        Hashtable TestSmtpPort(string address, int port);
        Hashtable TestSmtpCertificate(string certPath, string keyPath);

        // SMTP Config History
        List<Hashtable> GetSmtpConfigHistory(int limit, string startDate, string endDate, string user, string changeType);
        List<Hashtable> GetSmtpConfigHistoryForKey(string key, int limit);
        List<Hashtable> PreviewSmtpRollback(int historyId);
        Hashtable RollbackSmtpConfig(int historyId, string reason);
        int CreateSmtpConfigBackup(string backupName);

        // SMTP Config Snapshots
        Hashtable RollbackSmtpConfigField(int historyId, string reason, string user);
        string CreateSmtpConfigSnapshot(string user);
        List<Hashtable> GetSmtpConfigSnapshots(int limit);
        List<Hashtable> PreviewSnapshotRestore(string snapshotDateStr);
        Hashtable RestoreFromSnapshot(string snapshotDateStr, string user);
        bool DeleteSmtpConfigSnapshot(string snapshotDateStr);

        NewSendersObj GetNewSendersInfo();
        string GetOSLanguage();
        PerimeterSMTPServersObj GetPerimeterSMTPInfo();
        int GetPFBase();
        PhishingObj GetPhishingInfo();
        string GetProductFolder();
        PublicFolderScanningObj GetPublicFolderScanningInfo();
        GeneralObj GetGeneralInfo();
        RemoteCommandsObj GetRemoteCommandsInfo();
        ReportingConfigurationObj GetReportingSettings();
        string GetRssWebAddressPath();
        ArrayList GetSmtpServers();
        SpamRazerObj GetSpamRazerInfo();
        ArrayList GetSqlServers();
        bool GetStatusNotifications();
        string GetSuiteFolder();
        URIDNSBlocklistObj GetURIDNSBlocklistInfo();
        string[] GetVersionInformation();
        VSAPIObj GetVsapiOptions();
        string GetWebAddressPath();
        bool Init(string ConfigDir);
        object InitializeLifetimeService();
        bool IsCluster { get; }
        bool IsClusterActive { get; }
        bool IsDNSTestSuccessful(string dnsAddress, bool isDefaultDns);
        string DecryptMEPassword(string key, string password);
        string EncryptMEPassword(string key, string password);
        List<IPDNS> LoadIPDNSBlockList();
        List<string> LoadIpsFromDomainList();
        List<PerimeterSMTPServer> LoadPerimeterSMTPList();
        List<URIDNS> LoadURIDNSBlockList();
        bool LookupEmail(string email, bool ldap);
        bool LookupEmail(string server, string port, bool anon, bool ssl, string uname, string pw, string bdn, string email, int version, bool ldap);
        bool AviraEnabled();
        string Oldkey { get; set; }
        bool RegisterSinks(int instance);
        string ResolveUser(string objectguid);
        string[] RetrieveBaseDNs();
        string[] RetrieveBaseDNs(string server, string port, bool anon, bool ssl, string user, string pw);




        void SetDirectoryHarvestingInfo(DirectoryHarvestingObj directoryHarvesting);
        void SetDNSInfo(DNSServerObj dnsServer);
        void SetGlobalActionsInfo(GenericActionsObj actions);
        void SetGreylistInfo(GreylistObj greylist);
        void SetHeaderCheckingInfo(HeaderCheckingObj headerChecking);
        void SetIPDNSBlocklistInfo(IPDNSBlocklistObj ipDNSBlocklist);
        void SetLocalUsers(ArrayList users);
        void SetLoggingInfo(AntiSpamLoggingObj logging);
        void SetNewSendersInfo(NewSendersObj newSender);
        void SetPerimeterSMTPInfo(PerimeterSMTPServersObj perimeterSmtp);
        void SetPhishingInfo(PhishingObj phishing);
        void SetPublicFolderScanningInfo(PublicFolderScanningObj publicFolderScanning);
        void SetGeneralInfo(GeneralObj general);
        void SetRemoteCommandsInfo(RemoteCommandsObj remoteCommands);
        void SetReportingSettings(ReportingConfigurationObj rSettings);
        void SetSpamRazerInfo(SpamRazerObj spamRazer);
        void SetURIDNSBlocklistInfo(URIDNSBlocklistObj uriDnsBlocklistObj);
        void SetVsapiOptions(VSAPIObj vsapiOptions);
        bool SophosEnabled();
        void StartSmtpService(ArrayList stoppedDependencies);
        ArrayList StopSmtpService();
        bool TestConnection(ReportingConfigurationObj rSettings);
        bool TestPublicFolderIMAP(string server, string username, string password, int port, bool useSSL);
        bool ScanPublicFolderIMAP(string server, string username, string password, int port, bool useSSL);
        bool ScanPublicFolderMAPI();
        void UnInit();
        bool UnRegisterSinkId(string id, string eventguid, string bindingguid);
        bool UnregisterSinks();
        int UpdateComponent(string compstr);
        int UpdateComponent(string compstr, string basename, bool force);
        bool ValidateKey(string key);
        bool ValidateReportingSettings(ReportingConfigurationObj rSettings);

        bool GetWhiteListAndBlackListEnabledStatus(out bool pwblWhitelistEnabled, out bool pwblBlockListEnabled);
        ReportingConfigurationObj GetReportingSettingsWithRetention();
        void GenerateCountCaches();
        List<ServiceStatus> LoadServiceStatuses();
        void InsertLogItem(EmailLog el);
        void MarkLogItemDkimSigned(string uniqueEmailId);
        List<EmailLog> GetFilteredLogs(EmailFilters ef, int pageNumber, int pagerSize, string sortField, string sortFieldOrder);
        int GetFilteredLogsCount(EmailFilters ef);
        bool IsNewLogRecord(int lastLoadedId, out int newLastId);
        string GetMalwareQuarantineStoreSize(bool isGetCached);
        string GetSpamQuarantineStoreSize();
        string GetFreeDiskSpace();
        UpdateStatusMessage GetVSEngineUpdates(string key);
        UserManagement GetUserManagementObject();
        void SaveUserManagementObject(UserManagement u, bool synchronizeIfRequired = false);
        List<SidInfo> SearchByName(string name);
        bool AclXmlUpdated();
        QuarantineSettingsObj GetQuarantineSettings();
        QuarantineSettingsGeneralObj GetQuarantineSettingsGeneral();
        QuarantineSettingsUserSettingsObj GetQuarantineSettingsUserSettings();
        void SaveQuarantineSettings(QuarantineSettingsObj qs);
        List<string> GetPOP2ExchangeLogs();
        List<WhitelistBlocklistDomainObj> GetWhiteListAndAutoWhitelistStatistics();
        ImportStatusObj GetImportStatus(ItemInProgress item);
        ImportStatusObj GetImportStatus(ItemInProgress type, string ruleid);
        bool ImportAntiPhisingKeywordList(byte[] streamArray, string extension);
        bool ImportContentCheckSubjectList(byte[] streamArray, string parentId, int records, string extension);
        bool ImportContentCheckBodyList(byte[] streamArray, string parentId, int records, string extension);
        bool ImportSpamContentCheckSubjectList(byte[] streamArray, string extension);
        bool ImportSpamContentCheckBodyList(byte[] streamArray, string extension);
        bool ImportBlockList(byte[] streamArray, string extension);
        bool ImportWhiteList(byte[] streamArray, string extension);
        bool ImportWhiteListBodyKeyword(byte[] streamArray, string extension);
        bool ImportWhiteListSubjectKeyword(byte[] streamArray, string extension);
        bool ImportPersonalBlocklist(byte[] streamArray, string SID);
        bool ImportPersonalWhitelist(byte[] streamArray, string SID);
        AntiSpoofingObj GetAntiSpoofing();
        void SaveAntiSpoofing(AntiSpoofingObj newInformation);
        UpdateResults AddWhiteListSubjectKeyword(string itemsToAdd);
        UpdateResults DeleteWhiteListSubjectKeyword(string itemsToDelete);
        UpdateResults AddWhiteListBodyKeyword(string itemsToAdd);
        UpdateResults DeleteWhiteListBodyKeyword(string itemsToDelete);
        UpdateResults AddContentCheckBodyList(List<ContCheckSubBodyObj> itemsToAdd);
        UpdateResults DeleteContentCheckBodyList(List<ContCheckSubBodyObj> itemsToDelete);
        UpdateResults DeleteContentCheckSubjectList(List<ContCheckSubBodyObj> itemsToDelete);
        UpdateResults AddContentCheckSubjectList(List<ContCheckSubBodyObj> itemsToAdd);
        string GetServerConstant(string constantName);
        TemplateObj GetTemplate(string templateId);
        void SaveTemplate(TemplateObj template, bool withImages);
        byte[] FileContent(string filePath);
        void SetVirusScan(MEC.Configuration.Base.AntiVirusRules.VirusScan virusScan);
        void SetVirusScanList(MEC.Configuration.Base.AntiVirusRules.VirusScanList virusScanList);
        void SetVirusScanListPriority();
        void SetTrojan(MEC.Configuration.Base.AdvancedEmailSecurityRules.Trojan trojan);
        void SetEmailExploitConfiguration(MEC.Configuration.Base.AdvancedEmailSecurityRules.EmailExploitConfiguration emailExploitConfiguration);
        void AddEmailExploitList(List<MEC.Configuration.Base.AdvancedEmailSecurityRules.EmailExploitListItem> emailExploitList);
        /// <summary>
        /// Refreshes the write mechanism for this installation.
        /// </summary>
        void AntiSpamWriteRefresh();

        bool IsAuthenticate(string userName, string password, string domain);
        bool IsUsingGFIMESMTP();

        #region Log Management - Release and Delete Log File

        /// <summary>
        /// Releases, closes, and permanently deletes a log file from the disk.
        /// </summary>
        /// <param name="logFileName">Name of the log file to release and delete.</param>
        /// <returns>True if successfully released and deleted, false otherwise.</returns>
        bool ReleaseAndDeleteLogFile(string logFileName);

        #endregion
        #region Database Archiving
        /// <summary>
        /// Archives old SMTP configuration history entries to a CSV file and deletes them from the database.
        /// </summary>
        /// <param name="retentionMonths">Records older than this many months will be archived.</param>
        /// <param name="archivePath">Directory where CSV files will be saved.</param>
        /// <returns>Number of records archived and deleted.</returns>
        int ArchiveSmtpConfigHistory(int retentionMonths, string archivePath);

        /// <summary>
        /// Gets the count of old SMTP configuration history entries eligible for archival.
        /// </summary>
        /// <param name="retentionMonths">Records older than this many months will be counted.</param>
        /// <returns>Number of records that can be archived.</returns>
        int GetOldSmtpHistoryCount(int retentionMonths);

        /// <summary>
        /// Gets statistics about SMTP configuration history size and age distribution.
        /// </summary>
        Hashtable GetSmtpHistoryStatistics();
        #endregion

        #region MS365 Graph Connector

        Ms365GraphSettings GetMs365GraphSettings();
        void SetMs365GraphSettings(Ms365GraphSettings settings);
        Ms365GraphSyncState GetMs365GraphSyncState();
        void SetMs365GraphSyncState(Ms365GraphSyncState state);
        /// <summary>
        /// Records a "Sync Now" request for a MS365 Graph API connection.
        /// </summary>
        void RequestMs365GraphSyncNow();
        /// <summary>
        /// Returns the UTC timestamp of the most recent "Sync Now" request, or null if none has been made.
        /// </summary>
        DateTime? GetMs365GraphSyncNowRequestUtc();

        /// <summary>
        /// Gets the MS365 SMTP Relay configuration file content
        /// </summary>
        string ReadSMTPRelayConfig();

        /// <summary>
        /// Gets the MS365 SMTP Relay Status from the Service
        /// </summary>
        string GetSMTPRelayStatus();

        /// <summary>
        /// Generates a PowerShell script that configures an Exchange Online tenant to route mail through the ME gateway.
        /// </summary>
        string GenerateMs365PowerShellScript(string gatewayPublicIps, Ms365QuarantineMode quarantineMode);

        /// <summary>
        /// Generates a PowerShell script that creates the app registration needed for the Microsoft Graph
        /// sync of MS365 quarantine logs into ME.
        /// </summary>
        string GenerateMs365GraphAppSetupPowerShellScript();

        /// <summary>
        /// Inserts a log entry retrieved from a stale Microsoft 365 Quarantine sync.
        /// </summary>
        bool InsertMs365StaleSyncLogItem(EmailLog logItem);

        #endregion
    }
}
