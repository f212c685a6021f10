/*
 * Enums that the settings objects and the remoting/WCF callers name in this namespace. Callers
 * written at different times spell the same value in several ways; every spelling is kept as a
 * member with the same value.
 */
namespace MEC.Configuration.Base
{
    /// <summary>What a filter does with a message it catches.</summary>
    public enum ActionType
    {
        Quarantine = 0,
        Delete = 1,
        PerformActions = 2,

        QUARANTINE = Quarantine, QARANTINE_EMAIL = Quarantine, ActionTypeQuarantine = Quarantine, ActionType_Quarantine = Quarantine,
        DELETE = Delete, DELETE_EMAIL = Delete, DeleteEmail = Delete, DeleteMail = Delete, DeleteMessage = Delete,
        ActionTypeDeleteMail = Delete, ActionType_DeleteEmail = Delete,
        PERFORM_ACTIONS = PerformActions, PerformAction = PerformActions, PerformCustomActions = PerformActions,
        ActionTypePerformActions = PerformActions, ActionType_PerformActions = PerformActions, DO_NOTHING = PerformActions
    }

    /// <summary>Where "perform actions" delivers a caught message.</summary>
    public enum ActionDeliveryType
    {
        Inbox = 0,
        ExchangeJunk = 1,
        ExchangeSubFolder = 2,

        INBOX = Inbox, USER_INBOX = Inbox, MailboxInbox = Inbox, DeliverToMailRecipientsInbox = Inbox, DELIVER_TO_INBOX = Inbox,
        DeliverEmailToMailboxInbox = Inbox, ActionDeliveryType_Inbox = Inbox,
        EXCHANGE_JUNK = ExchangeJunk, DELIVER_TO_EXCHANGEJUNK = ExchangeJunk, ExchangeJunkFolder = ExchangeJunk, Junk = ExchangeJunk,
        JunkEmail = ExchangeJunk, JunkFolder = ExchangeJunk, MoveToExchangeUserJunkEmailFolder = ExchangeJunk,
        DeliverEmailToMailboxExchangeJunkMailfolder = ExchangeJunk, ActionDeliveryType_ExchangeJunk = ExchangeJunk,
        EXCHANGE_SUBFOLDER = ExchangeSubFolder, DELIVER_TO_EXCHANGESUB = ExchangeSubFolder, USER_SUBFOLDER = ExchangeSubFolder,
        ExchangeSub = ExchangeSubFolder, ExchangeSubFoldler = ExchangeSubFolder, SubFolder = ExchangeSubFolder, Subfolder = ExchangeSubFolder,
        ExchangeMailboxSubfolder = ExchangeSubFolder, MoveToExchangeUserMailboxSubfolder = ExchangeSubFolder,
        MoveEmailToSubfolderInMailbox = ExchangeSubFolder, ActionDeliveryType_ExchangeMailboxSubfolder = ExchangeSubFolder
    }

    /// <summary>Where "perform actions" puts its tag.</summary>
    public enum ActionTagType
    {
        PrependSubject = 0,
        AppendSubject = 1,
        TagHeader = 2,

        PREPEND_SUBJECT = PrependSubject, Prepend = PrependSubject, PrependToSubject = PrependSubject,
        PrependSubjectWithTag = PrependSubject, SubjectStart = PrependSubject, ActionTagType_PrependSubject = PrependSubject,
        APPEND_SUBJECT = AppendSubject, Append = AppendSubject, AppendToSubject = AppendSubject,
        AppendSubjectWithTag = AppendSubject, SubjectEnd = AppendSubject, ActionTagType_AppendSubject = AppendSubject,
        TAG_HEADER = TagHeader, TagHead = TagHeader, Header = TagHeader, HeaderTag = TagHeader, AddHeader = TagHeader,
        AppendTagAfterMessageHeaders = TagHeader, ActionTagType_PrependHead = TagHeader
    }

    /// <summary>
    /// Filter ids of the anti-spam filter priority list (FilterObj.Id), numbered in the order of
    /// their default priorities.
    /// </summary>
    public enum FilterTypeEnum
    {
        EmailSizeFilter = 1,
        WorldwideCountryLocationFilter,
        SMTPServerReputationFilter,
        NewSenderFilter,
        BannedExtensionAttachmentFilter,
        ExploitFilter,
        OutboundSpamSuspectFilter,
        AttachmentInspectionFilter,
        SPFPolicyFilter,
        MultipartToTextHtmlRatioFilter,
        HijackRuleFilter,
        DenyList,
        AllowList,
        HeaderFilter,
        HTMLFilter,
        KeywordsFilter,
        FuzzyFilter,
        SpamQuestionnaire,
        RBLFilter
    }

    /// <summary>Filter ids as the IP DNS blocklist page names them.</summary>
    public enum FilterType
    {
        DNS_BL = FilterTypeEnum.RBLFilter
    }

    /// <summary>At which stage of the SMTP conversation a filter runs.</summary>
    public enum FilterLevelType
    {
        FilterLevel_None = 0,
        SMTPData = 1,
        FullEmail = 2,

        Full = FullEmail, Message = FullEmail
    }

    /// <summary>Exchange version of a server; ExchangeInfoObj maps its code 0..8 to None..e2025.</summary>
    public enum ExchangeVersion
    {
        None = 0,
        e2000,
        e2003,
        e2007,
        e2010,
        e2013,
        e2016,
        e2019,
        e2025,
        Unknown,

        Nil = None, NoExchange = None, ExchangeNone = None, SMTPRelay = None,
        Exchange2003 = e2003, Exchange2007 = e2007, Exchange2010 = e2010
    }

    /// <summary>Licence state of one scanning engine.</summary>
    public enum EngineLicenseStatus
    {
        NotLicensed = 0,
        Licensed = 1,
        Evaluation = 2,
        EvaluationExpired = 3,
        Expired = 4,
        Invalid = 5,
        NotInstalled = 6,
        MaintenanceExpired = 7,
        MaintenanceFuture = 8,
        ExpiredGrace = 9,
        LimitedEvaluation = 10,
        NoSubscr = 11,
        ErrLic = 12,
        perSrvNone = 13,
        perSrvExpired = 14,
        Registered_and_Trial = 15,

        EngineLicenseNotPresent = NotLicensed,
        Active = Licensed, Paid = Licensed, LICENSE_VALID = Licensed, Registered = Licensed,
        EvaluationActive = Evaluation, InEvaluation = Evaluation, EngineEvalTimeNotExpired = Evaluation, Trial = Evaluation,
        EngineEvalTimeExpired = EvaluationExpired,
        LICENSE_EXPIRED = Expired,
        INVALID = Invalid,
        MAINTENANCE_EXPIRED = MaintenanceExpired, MAINTENANCE_FUTURE = MaintenanceFuture,
        EXPIREDGRACE = ExpiredGrace
    }

    /// <summary>Role of this machine in centralised quarantine or reporting.</summary>
    public enum CentralizationStatus
    {
        /// <summary>Stores locally.</summary>
        None = 0,
        /// <summary>Is the central host that others store on.</summary>
        Server = 1,
        /// <summary>Stores on a remote central host.</summary>
        Client = 2,

        NONE = None, Local = None, Off = None, Nonenrolled = None,
        Host = Server, MASTER = Server,
        SLAVE = Client, Slave = Client, Enabled = Client, On = Client, Enrolled = Client, Centralized = Client,
        Connected_To_Hub = Client, RemoteCentralizeReport = Client, apply = Client, displayInCentralized = Client
    }

    /// <summary>Role of a host in the list of centralisation hosts.</summary>
    public enum CentralizedServerStatus
    {
        Standalone = 0,
        Master = 1,
        Slave = 2
    }

    /// <summary>Result of an Outlook add-in (client access) call.</summary>
    public enum ClientAccessResult
    {
        Success = 0,
        Error = 1,
        EmailAlreadyExists = 2,
        EmailAddressLocal = 3,
        EntryNotFound = 4,

        NoError = Success, SUCCESS = Success, SubmitOk = Success, None = Success,
        Fail = Error, Failure = Error, FAILURE = Error, NotSuccess = Error, Internal = Error,
        Exists = EmailAlreadyExists, Duplicate = EmailAlreadyExists,
        NonExisting = EntryNotFound
    }

    /// <summary>Place of a chunk in a message that the Outlook add-in uploads in parts.</summary>
    public enum ClientAccessChunkStat
    {
        Begin = 0,
        Continue = 1,
        End = 2,

        Start = Begin, FIRST_CHUNK = Begin, AddToSpamStart = Begin,
        AddToSpamContinue = Continue,
        Finished = End, LAST_CHUNK = End, AddToSpamEnd = End
    }

    /// <summary>Usage counters of the Outlook add-in.</summary>
    public enum ClientAccessCountIncrementer
    {
        WhitelistsGivenIndividually,
        BlocklistsGivenIndividually,
        MarkAsSpam,
        MarkAsNotSpam
    }

    /// <summary>Kind of a quarantined message's address.</summary>
    public enum AddressType
    {
        SMTP = 0,
        Exchange = 1,
        Envelope = 2,
        Recipient = 3,
        Others = 4,

        Smtp = SMTP, Ex = Exchange
    }

    /// <summary>Plug-in groups that a licence or a setting switches on and off together.</summary>
    public enum GroupedPlugin
    {
        GroupedPluginSideCovertChannelGrammar = 0,
        GroupedPluginAntiSpam = 1,
        GroupedPluginAntiPhishing = 2,
        GroupedPluginHeuristics = 3,
        GroupedPluginContentFilter = 4,
        GroupedPluginAttachmentChecker = 5,
        GroupedPluginVirusScanning = 6,
        GroupedPluginSandBoxing = 7,
        GroupedPluginAntiSpamEngine = 8,
        HTMLChecker = 9,
        SizeLimit = 10,
        SenderPolicyFramework = 11,
        EmailReputation = 12,

        AntiSpam = GroupedPluginAntiSpam, AntiSpam2 = GroupedPluginAntiSpam, AntiSpamOnly = GroupedPluginAntiSpam,
        AntispamFeatures = GroupedPluginAntiSpam, AntiSpoofing = GroupedPluginAntiSpam, ISPlugins = GroupedPluginAntiSpam,
        LanguageDetection = GroupedPluginAntiSpam, OutlookPlugin = GroupedPluginAntiSpam, WhiteList = GroupedPluginAntiSpam,
        ZtC_Blocklist = GroupedPluginAntiSpam,
        AntiPhishing = GroupedPluginAntiPhishing,
        ContentFiltering = GroupedPluginContentFilter, ContentManagement = GroupedPluginContentFilter,
        Content_Filtering = GroupedPluginContentFilter, KeywordFiltering = GroupedPluginContentFilter,
        KeywordChecker = GroupedPluginContentFilter,
        AttachmentControl = GroupedPluginAttachmentChecker,
        AntiVirus = GroupedPluginVirusScanning, EmailSecurity = GroupedPluginVirusScanning,
        ScanningGroupsManager = GroupedPluginAntiSpamEngine
    }

    /// <summary>Update engines whose state the dashboard shows.</summary>
    public enum EngineEnum
    {
        UWD,
        EWD,
        UPDATE_SOPHOS_DB,
        UPDATE_AS_BW,
        UPDATE_CS_WD_DB,
        UPDATE_CS_BODY
    }

    /// <summary>Result of the last update attempt.</summary>
    public enum AttempResult
    {
        Never = 0,
        Successful = 1,
        DownloadFailed = 2,
        MergeFailed = 3,

        NotAttempted = Never, Download = DownloadFailed, DonwloadFailed = DownloadFailed
    }

    /// <summary>Which DNS server the anti-spam filters ask.</summary>
    public enum DNSType
    {
        Default,
        Specified
    }

    /// <summary>How directory harvesting looks up recipients.</summary>
    public enum DirectoryHarvestingLookupType
    {
        NATIVE,
        LDAP
    }

    /// <summary>What to do with an entry of a quarantine user-settings list.</summary>
    public enum EmailAction
    {
        None,
        Add,
        Delete
    }

    /// <summary>Which address of a message a greylist exclusion matches.</summary>
    public enum GreyListExclusionDirection
    {
        Sender = 0,
        Recipient = 1,

        Receiver = Recipient
    }

    /// <summary>Kind of database a list server keeps its subscribers in.</summary>
    public enum DBType
    {
        Access,
        SQL
    }

    /// <summary>Why the licence service is asked to call home (IRemotingHelper.callHome takes an int).</summary>
    public static class CallHomeReason
    {
        public const int LicenseKeyChanged = 1;
        public const int SyncNow = 2;
    }

    /// <summary>Where a disclaimer goes in the message.</summary>
    public enum DisclaimerPosition
    {
        Top,
        Bottom
    }

    /// <summary>Whom a disclaimer applies to.</summary>
    public enum DisclaimerType
    {
        Domain,
        UserGroup
    }

    /// <summary>Character set a disclaimer text is written in.</summary>
    public enum DisclaimerEncoding
    {
        utf8
    }
}
