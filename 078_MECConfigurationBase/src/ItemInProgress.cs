/*
 * Names eleven list kinds, numbered Whitelist 0 through PersonalBlocklist 10; the last seven
 * members are aliases. Body and Subject resolve to the whitelist keyword lists (1 and 2), not to
 * the content-check lists.
 */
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
        PersonalBlocklist,
        WhiteList = Whitelist,
        AntiPhishingKeywords = AntiPhishingKeyword,
        Body = WhitelistBodyKeyword,
        Subject = WhitelistSubjectKeyword,
        SpamContentFilterBodyText = SpamContentCheckBodyList,
        SpamContentConditionSubj = SpamContentCheckSubjectList,
        ContentCheckSubjectBlockList = ContentCheckSubjectList
    }
}
