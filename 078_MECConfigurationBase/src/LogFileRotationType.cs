namespace MEC.Configuration.Base
{
    public enum LogFileRotationType
    {
        Null,
        BySize,
        ByTime
    }
}
