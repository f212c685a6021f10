/*
 * The same three choices as the archive size action, applied to nesting limits.
 */
namespace Ninja.Plugins.AVPlugin
{
    public enum MaxNestedArchiveLimitAction
    {
        DELIVERANDNOTIFY,
        DELETE,
        QUARANTINE
    }
}
