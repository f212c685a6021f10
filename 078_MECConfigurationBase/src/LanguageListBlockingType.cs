namespace MEC.Configuration.Base
{
    public enum LanguageListBlockingType
    {
        Null,
        BlockList,
        BlockAllNotOnList
    }
}
