namespace MEC.QAS
{
    using System;

    [Flags]
    public enum PluginFlags
    {
        // Fields
        NONE = 0,
        STOPPLUGINCHAIN = 1
    }
}
