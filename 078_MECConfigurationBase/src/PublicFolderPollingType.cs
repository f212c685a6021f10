/*
 * Null (0) is the default; MAPI through WebServices are 1 to 4.
 */
namespace MEC.Configuration.Base
{
    public enum PublicFolderPollingType
    {
        Null,
        MAPI,
        IMAP,
        WebDAV,
        WebServices
    }
}
