/*
 * Enum of graph time ranges, from six hours up to one year.
 */
namespace SelraNix.Configuration
{
    public enum GraphTimeLine
    {
        Past6Hours,
        PastDay,
        Past2Days,
        PastWeek,
        PastMonth,
        PastYear
    }
}
