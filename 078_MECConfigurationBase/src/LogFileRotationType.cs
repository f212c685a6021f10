/*
 * Null is 0, the default; BySize is 1 and ByTime 2, each with one alias.
 */
namespace MEC.Configuration.Base
{
    public enum LogFileRotationType
    {
        Null,
        BySize,
        ByTime,
        ControlBySize = BySize,
        ControlByTime = ByTime
    }
}
