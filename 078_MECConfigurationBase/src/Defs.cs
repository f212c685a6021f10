/*
 * Shared definitions: report refresh windows, SQL sort keywords, a status tri-state, database
 * types, plugin identifiers and update result codes, where many members are aliases of others.
 */
namespace MEC.Configuration.Base
{
    /// <summary>
    /// HOURS6 through DAYS7 take 0 to 3, so MONTHLY is set explicitly to 4 to follow them.
    /// </summary>
    public enum REFRESH { HOURS6, HOURS24, HOURS48, DAYS7, Last6hours = HOURS6, LastDay = HOURS24, Last2Days = HOURS48, LastWeek = DAYS7, MONTHLY = 4 };

    public struct SQLORDER
    {
        public const string ASC = "ASC";
        public const string DESC = "DESC";
    }

    public enum Status { Null, Enabled, Disabled }

    public enum ReportingDatabaseType { Null, SQLServer, Firebird, MsSql = SQLServer, SQL = SQLServer, SQLSERVER = SQLServer }

    public enum ReportingAntispamPluginId
    {
        Blacklist = 1,
        /// <summary>
        /// Whitelist shares 1 with Blacklist, so HeaderChecking continues at 2 and IpBlocklist ends
        /// at 16.
        /// </summary>
        Whitelist = Blacklist,
        HeaderChecking,
        KeywordChecking,
        Bayesian,
        Dnsbl,
        Spf,
        DirectoryHarvesting,
        Surbl,
        NewSenders,
        Purbl,
        Spamrazer,
        Greylisting,
        Antispoofing,
        PersonalBlocklist,
        PersonalWhitelist,
        IpBlocklist,
        LanguageDetection = 30,
        None = 0
    }

    public enum ReportingMalwarePluginId
    {
        AttachmentFilter = 1,
        KeywordFilter,
        Decompression = 4,
        HtmlSanitizer = 6,
        McAfee = 8,
        Norman = 9,
        Trojan = 11,
        VSE = 13,
        EmailExploit = 15,
        BitDefender = 16,
        Zenvivio = 19,
        AdvancedFiltering = 20,
        Avira = 21
    }

    /// <summary>
    /// Done (0) has three aliases, and ItemNotFound is pinned to 6, right after NotAllDeleted (5).
    /// </summary>
    public enum UpdateResults { Done, Failed, AlreadyInList, SomeAlreadyInList, Deleted, NotAllDeleted, Success = Done, Added = Done, None = Done, ErrorHandled = Failed, ItemAlreadyInDb = AlreadyInList, ItemNotFound = 6 };
}
