/*
 * Two choices, migrate or use defaults, with implicit values 0 and 1.
 */
namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public enum ProductMigrationMode
    {
        Migrate,
        UseDefaults,
    }
}
