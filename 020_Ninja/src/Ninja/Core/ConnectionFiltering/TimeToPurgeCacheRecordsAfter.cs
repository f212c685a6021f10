/*
 * Purge intervals for cache records; each value equals its hour count.
 */
namespace Ninja.Core.ConnectionFiltering
{
    public enum TimeToPurgeCacheRecordsAfter
    {
        SixHours = 6,
        TwelveHours = 12,
        EighteenHours = 18,
        TwentyFourHours = 24
    }
}
