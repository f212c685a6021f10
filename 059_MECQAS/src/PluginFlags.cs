namespace MEC.QAS
{
    using System;

    [Flags]
    public enum PluginFlags
    {
        // Fields
        NONE = 0,
        STOPPLUGINCHAIN = 1,
        // the names other plug-in versions and the coordinator use for the stop flag
        TPR = STOPPLUGINCHAIN,
        Stop = STOPPLUGINCHAIN,
        // the item is to be dropped (set by the quarantine action on a directory harvest)
        DROP_ITEM = 2
    }
}
