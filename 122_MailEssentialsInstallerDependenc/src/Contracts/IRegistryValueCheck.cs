/*
 * Declares a named check whose VerifyValue decides if a registry value is acceptable. It also
 * defines enums for the registry requirement mode (check a value or only require the key) and the
 * targeted Windows Server versions.
 */
using MailEssentials.Utilities.Composition;
using MailEssentials.Installer.Dependencies.Cfg.Model;

namespace MailEssentials.Installer.Dependencies.Contracts
{
    public interface IRegistryValueCheck
    {
        string Name { get; set; }

        bool VerifyValue(object registryValue);
    }
}

namespace MailEssentials.Installer.Dependencies.Detectors
{
    public enum RegistryInstallRequirementMode
    {
        CheckValue,
        KeyPresent
    }

    public enum TargetOsVersion
    {
        WindowsServer2003,
        WindowsServer2008,
        WindowsServer2012,
        WindowsServer2016
    }
}
