/*
 * Targeting values for OS type and bitness; in the bitness flags, Any is its own bit and not
 * 64-bit combined with 32-bit.
 */
using System;
using System.ServiceProcess;

namespace MailEssentials.Installer.Dependencies.Conditions
{
    public enum OperatingSystemType
    {
        Server,
        Client,
        Any
    }

    [Flags]
    public enum TargetBitness
    {
        Target64Bit = 0x1,
        Target32Bit = 0x2,
        Any = 0x4
    }
}
