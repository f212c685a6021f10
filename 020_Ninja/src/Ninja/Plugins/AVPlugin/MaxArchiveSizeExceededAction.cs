/*
 * Three choices when an archive exceeds its size limit: deliver with notice, delete or quarantine.
 */
namespace Ninja.Plugins.AVPlugin
{
    public enum MaxArchiveSizeExceededAction
    {
        DELIVERANDNOTIFY,
        DELETE,
        QUARANTINE
    }
}
