/*
 * Null (0) is also the default value; BlockList is 1 and BlockAllNotOnList 2, each with two
 * aliases.
 */
namespace MEC.Configuration.Base
{
    public enum LanguageListBlockingType
    {
        Null,
        BlockList,
        BlockAllNotOnList,
        LIST = BlockList,
        BlockSelectedLanguage = BlockList,
        NOT_LIST = BlockAllNotOnList,
        AllowSelectedLanguage = BlockAllNotOnList
    }
}
