namespace MEC.Configuration.Base
{
    public enum REFRESH { HOURS6, HOURS24, HOURS48, DAYS7 };

    public struct SQLORDER
    {
        public const string ASC = "ASC";
        public const string DESC = "DESC";
    }

    public enum Status { Null, Enabled, Disabled }

    public enum ReportingDatabaseType { Null, SQLServer, Firebird }

    public enum ReportingAntispamPluginId
    {
        Blacklist = 1,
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
        LanguageDetection = 30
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

    public enum UpdateResults { Done, Failed, AlreadyInList, SomeAlreadyInList, Deleted, NotAllDeleted };
}
