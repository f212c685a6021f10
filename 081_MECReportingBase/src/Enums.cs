/*
 * Defines shared enumerations for report databases, output file types, report kinds, user roles,
 * date ranges, directions, grouping, job progress and antispam checks. Many members carry several
 * names for one value, so values compare equal whichever naming set a caller uses, and Enum.Parse
 * accepts every alias. Converting a value back to text may return any of the names that share it.
 * Members without explicit numbers count from zero in declared order, so inserting one shifts
 * every later value.
 */
using System;

namespace MEC.Reporting.Base
{
    // Callers of several versions name the same members differently: the extra names are aliases of the same values.
    public enum REPORTDB { FIREBIRD, MSSQL, UNKNOWN, Firebird = FIREBIRD, SQLITE = FIREBIRD, SQLLITE = FIREBIRD, SQLSERVER = MSSQL, NONE = UNKNOWN };
    [Serializable]
    public enum FILETYPE { Xlsx, Rtf, Mht, Html, Csv, Png, Image, Pdf, None,
        /// <summary>
        /// EXCEL, XLS and XLSX are all 0 (Xlsx), so a switch on a FILETYPE can list only one name
        /// per value.
        /// </summary>
        EXCEL = Xlsx, XLS = Xlsx, XLSX = Xlsx, DOC = Rtf, RTF = Rtf, MHT = Mht, MHTML = Mht, HTML = Html, CSV = Csv,
        IMAGE = Png, IMG = Png, JPEG = Png, IMAGE_COLOR = Image, PDFIMAGE = Image, TIFF = Image, PDF = Pdf };
    [Serializable]
    public enum REPORTTYPE { EmailDirectionGraph, EmailsBlocked, EmailsBlockedGraph, EmailDirection, UserReport, LocalEmailReport, SpamFilterReport, SpamFilterGraph, None,
        EMAILDIRECTION_GRAPHICAL = EmailDirectionGraph, EMAILSBLOCKED_TABULAR = EmailsBlocked, EMAILSBLOCKED_GRAPHICAL = EmailsBlockedGraph,
        EMAILDIRECTION_TABULAR = EmailDirection, USERREPORT_EXISTING = UserReport, USERREPORT_ALL = LocalEmailReport,
        SPAMFILTER_TABULAR = SpamFilterReport, SPAMFILTER_GRAPHICAL = SpamFilterGraph };
    /// <summary>
    /// Numbering starts at 1, so Both is 3, None is 4, and a default USERTYPE (0) matches no
    /// member.
    /// </summary>
    [Serializable]
    public enum USERTYPE { Recipient = 1, Sender, Both, None, RECEIPIENT = Recipient, SENDER = Sender, RECEIPIENT_SENDER = Both };
    [Serializable]
    public enum FILTER_RANGE { Custom, Today, Yesterday, Last_7_days, Last_30_days, None,
        custom = Custom, TODAY = Today, YESTERDAY = Yesterday, LASTSEVENDAYS = Last_7_days, LASTTHREEDAYS = Last_30_days };
    /// <summary>
    /// None sits before OUTBOUND_INTERNAL, so AllDirections is -1, INBOUND_INTERNAL is 2, None is 3
    /// and OUTBOUND_INTERNAL is 4.
    /// </summary>
    [Serializable]
    public enum FILTER_DIRECTION { AllDirections = -1, INBOUND, OUTOBOUND, INBOUND_INTERNAL, None, OUTBOUND_INTERNAL,
        ANY_INBOUND = INBOUND, ANY_OUTBOUND = OUTOBOUND, ANY_INTERNAL = INBOUND_INTERNAL,
        DIRECTION_IN = INBOUND, DIRECTION_OUT = OUTOBOUND, DIRECTION_INTERNAL = INBOUND_INTERNAL };
    [Serializable]
    public enum FILTER_GROUP { Day, Week, Month, Year, None, BY_DAY = Day, BY_WEEK = Week, BY_MONTH = Month, BY_YEAR = Year };
    [Serializable]
    public enum PROGRESS { Idle, InProgress, Done, Failed,
        /// <summary>
        /// WAITING_IN_QUEUE shares InProgress's value, so a queued job and a running one cannot be
        /// told apart.
        /// </summary>
        IN_PROGRESS = InProgress, inProgress = InProgress, WAITING_IN_QUEUE = InProgress,
        DONE = Done, COMPLETE = Done, COMPLETED = Done, FAILED = Failed, ERROR = Failed, Error = Failed };
    /// <summary>
    /// OutOfMemory is 0, so a default UcrResult reads as OutOfMemory, and casting PROGRESS.Done (2)
    /// to this type gives InProgress.
    /// </summary>
    [Serializable]
    public enum UcrResult { OutOfMemory, Idle, InProgress, Done, Failed,
        UCR_INSUFFICIENT_MEMORY = OutOfMemory, UCR_OK = Idle, UCR_REPORT_READY = Idle, UCR_IN_PROGRESS = InProgress, Scheduled = InProgress,
        UCR_UPDATE = Done, UCR_UNKNOWN = Failed };

    /// <summary>
    /// Values are fixed at 1 to 14, 16 and 30; 0 and 15 have no member, so default(ANTISPAM) or a
    /// cast of 15 is unnamed.
    /// </summary>
    public enum ANTISPAM
    {
        BLACKLIST = 1,
        HEADER_CHECKS = 2,
        BODY_KEYWORDS = 3,
        BAYESIAN_ANALYSIS = 4,
        DNSBL_SERVICE = 5,
        SPF = 6,
        DIRECTORY_HARVESTING = 7,
        SURBLDNS_SERVICE = 8,
        NEW_USERS = 9,
        PHISHING = 10,
        SPAMRAZER = 11,
        GREYLIST = 12,
        ANTISPOOFING = 13,
        BLACKLIST_DYNAMIC = 14,
        ANTIVIRUS_RBL = 16,
        LANGUAGE_ANALYZER = 30,

        EMAIL_BLOCKLIST = BLACKLIST, SMTP_HEAD_CHECK = HEADER_CHECKS, SMTP_KEY_LIST = BODY_KEYWORDS, SMTP_BAYES = BAYESIAN_ANALYSIS,
        SMTP_IP_DNS_BL = DNSBL_SERVICE, SMTP_SPF = SPF, SMTP_DIR_HARVEST = DIRECTORY_HARVESTING, SMTP_URI_BLOCK = SURBLDNS_SERVICE,
        SMTP_NEWSLETTER = NEW_USERS, SMTP_A_PHISHING = PHISHING, SMTP_SPAM_RAZOR = SPAMRAZER, SMTP_GREY_LIST = GREYLIST,
        SMTP_A_SPOOFING = ANTISPOOFING, SMTP_ANAL_BLOCKLIST = BLACKLIST_DYNAMIC, SMTP_IP_BLOCKLIST = ANTIVIRUS_RBL,
        SMTP_LANGUAGEANALYZER = LANGUAGE_ANALYZER,

        /// <summary>
        /// This alias set has no names for SPF, SPAMRAZER, GREYLIST or LANGUAGE_ANALYZER.
        /// </summary>
        EMAIL_PLUGIN = BLACKLIST, HEADCHECK = HEADER_CHECKS, KEYCHECK = BODY_KEYWORDS, STAT_PLUGIN = BAYESIAN_ANALYSIS,
        IP_DNS = DNSBL_SERVICE, DIRHAR = DIRECTORY_HARVESTING, URIBLOCK = SURBLDNS_SERVICE, NS = NEW_USERS,
        AS_PHISHING = PHISHING, AS_SPOOFING = ANTISPOOFING, DNSBL = BLACKLIST_DYNAMIC, IPLIST = ANTIVIRUS_RBL
    }
}
