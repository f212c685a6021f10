namespace MEC.Configuration.Base
{       
    public enum ItemInProgress
    {
        Whitelist,
        WhitelistBodyKeyword,
        WhitelistSubjectKeyword,
        Blocklist,
        AntiPhishingKeyword,
        ContentCheckBodyList,
        ContentCheckSubjectList,
        SpamContentCheckBodyList,
        SpamContentCheckSubjectList,
        PersonalWhitelist,
        PersonalBlocklist
    }
}
