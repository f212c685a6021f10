/*
 * Describes how the service is registered with Windows. The installer runs under the LocalSystem
 * account, starts automatically, and takes its name, display name and description from the nested
 * Constants class. RestApiService reads the same name when it runs.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace LANDETRO.MailEssentials.RestApi
{
    /// <summary>
    /// RunInstaller(true) lets ManagedInstallerClass.InstallHelper, which
    /// RestApiService.InstallService and UninstallService call, discover and run this installer.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private readonly ServiceProcessInstaller processInstaller;
        private readonly ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            processInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();

            // Set the service account to LocalSystem (ensures administrative privileges)
            processInstaller.Account = ServiceAccount.LocalSystem;

            // Service configuration
            serviceInstaller.ServiceName = Constants.ServiceName;
            serviceInstaller.DisplayName = Constants.ServiceDisplayName;
            serviceInstaller.Description = Constants.ServiceDescription;
            // With Automatic, Windows starts the service at boot once it is registered.
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            // Register installers
            Installers.Add(processInstaller);
            // Both installers have to be added. The process installer supplies the account and the
            // service installer supplies the service entry.
            Installers.Add(serviceInstaller);
        }

        /// <summary>
        /// ServiceName here must match the ServiceName that RestApiService sets on itself;
        /// otherwise the installed entry and the running service would not correspond. The fields
        /// are public static and not readonly, so other code could change them at run time.
        /// </summary>
        public class Constants
        {
            public static string ServiceName = "LANDETRO.MailEssentials.RestApi";
            public static string ServiceDisplayName = "LANDETRO MailEssentials REST Api Service";
            public static string ServiceDescription = "Provides REST API functionality for LANDETRO MailEssentials";
        }
    }
}
