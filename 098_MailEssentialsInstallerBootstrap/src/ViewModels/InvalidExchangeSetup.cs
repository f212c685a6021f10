/*
 * Two kinds of invalid Exchange setup, with explicit values 0 and 1.
 */
namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public enum InvalidExchangeSetup
    {
        MissingBackendRole = 0,
        MissingHubAndMailboxRoles = 1,
    }

}
