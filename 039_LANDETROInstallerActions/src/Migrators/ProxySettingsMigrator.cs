using System;

using Microsoft.Deployment.WindowsInstaller;

using LANDETRO.Installer.Actions.Core;

using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;

namespace LANDETRO.Installer.Actions.Migrators
{
    /// <summary>
    /// Migrates the proxy settings, depending on the upgrade mode.
    /// </summary>
    class ProxySettingsMigrator : IMigrator
    {
        /// <summary>
        /// Does the migration.
        /// </summary>
        /// <param name="session">The session.</param>
        public void DoMigration(Session session)
        {
            CustomActionData data = session.CustomActionData;
            string installDir = data["installdir"];
            IConfiguration configuration = Db.OpenConfiguration(session, installDir);
            ProductMigrationMode migrationMode = (ProductMigrationMode) Convert.ChangeType(data["mode"], typeof(int));

            switch (migrationMode)
            {
                case ProductMigrationMode.MailSecurityOnly:
                    // Copy proxy settings from Malware proxy settings
                    ProxySettingsBase malwareProxySettings = configuration.GetMalwareProxySettings();

                    configuration.ProxySettings.Enabled = malwareProxySettings.Enabled;
                    configuration.ProxySettings.Address = malwareProxySettings.Address;
                    configuration.ProxySettings.Port = malwareProxySettings.Port;
                    configuration.ProxySettings.UseAuthentication = malwareProxySettings.UseAuthentication;
                    // Default properties for Username and Password are **changeit** instead of Get from registry
                    configuration.ProxySettings.Username = String.Empty;
                    configuration.ProxySettings.Password = String.Empty;
                    break;

                case ProductMigrationMode.MailEssentialsOnly:
                case ProductMigrationMode.MailEssentialsWithMailSecurity:
                    // Save from service, reads proxy settings from IIS
                    configuration.ProxySettings.ForceSave();
                    break;
            }

            configuration.Dispose();
        }
    }
}
