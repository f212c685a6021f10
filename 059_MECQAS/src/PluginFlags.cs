namespace MEC.QAS
{
    using System;

    [Flags]
    public enum PluginFlags
    {
        // Fields
        NONE = 0,
        None = NONE,
        STOPPLUGINCHAIN = 1,
        // the names other plug-in versions and the coordinator use for the stop flag
        TPR = STOPPLUGINCHAIN,
        Stop = STOPPLUGINCHAIN,
        STOP_PROCESSING = STOPPLUGINCHAIN,
        // the item is to be dropped (set by the quarantine action on a directory harvest)
        DROP_ITEM = 2,
        // its name in the older quarantine action (094), set at the same point
        OMIT_NOTIFY_ADMIN = DROP_ITEM
    }
}
