/*
 * Null (0) is the default; Daily, Weekly and Monthly are 1 to 3.
 */
namespace MEC.Configuration.Base
{
    public enum LogFileTime
    {
        Null,
        Daily,
        Weekly,
        Monthly
    }
}
