namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    /// <summary>
    /// Represents the connection types for user address repository
    /// </summary>
    public enum UserMode
    {
        ActiveDirectory = 1,
        Smtp = 2,
        RemoteAd = 3,
        LandetroDirectory = 4,
        LocalAd = ActiveDirectory,
        SimpleEmailConfiguration = Smtp,
    }
}
