namespace MEC.ExInfoStore
{

    using System;

    [Flags]
    internal enum CORE_FLAGS : int
    {
        RemoveFromQueue = 0x0001,         // Remove from Spool
        ModifyContent =   0x0002,         // Rebuild the body
        RemovePart =      0x0004,         // Remove a part
        ScanFailed =      0x0008,         // Validate everything, return Fault.
        Quarantine =      0x0010          // Forward an item to the quarantine queue.
    }
}
