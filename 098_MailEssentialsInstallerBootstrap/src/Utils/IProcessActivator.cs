namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils
{
    /// <summary>
    /// Represents a class that activates an arbitrary file.
    /// </summary>
    public interface IProcessActivator
    {
        /// <summary>
        /// Launches a process of the specified file.
        /// </summary>
        void Launch(string path, params string[] args);
    }
}
