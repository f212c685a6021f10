/*
 * Whether a ModifyPoints rule applies on the first occurrence or on every occurrence.
 */
namespace Ninja.Plugins.AntiSpamPlugin
{
    public enum ModifyPointsTimings
    {
        FirstOccurenceOnly,
        EachOccurence
    }
}
