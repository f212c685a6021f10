/*
 * PatchFrequency members are 0 to 3 and PatchMode members 0 to 1, by declaration order.
 */
namespace MEC.Configuration.Base
{
    public enum PatchFrequency
    {
        Daily,
        Weekly,
        MonthStart,
        MonthEnd
    }

    public enum PatchMode
    {
        Automatic, 
        Manual
    }
}
