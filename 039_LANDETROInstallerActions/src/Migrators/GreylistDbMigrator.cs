/*
 * Moves the greylist log files from the old product folder into the machine-wide Antispam folder
 * when the installer runs this migration. Both roots come from CustomActionData under the keys
 * InstallDir and MESInstallDir. Each file is moved on its own, so one failed move is logged and
 * the rest still run. The old folder itself is left in place.
 */
using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using LANDETRO.Installer.Actions.Core;
namespace LANDETRO.Installer.Actions.Migrators
{
    /// <summary>
    /// Migrates/Copies old greylist db
    /// </summary>
    internal class GreylistDbMigrator : IMigrator
    {
        /// <summary>
        /// Executes the greylist db logs migration
        /// </summary>
        /// <param name="session">Installer session</param>
        /// <exception cref="System.ArgumentNullException">session</exception>
        public void DoMigration(Session session)
        {
            // The check comes before anything reads the session, so a null session throws here
            // rather than failing inside logger creation.
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            SetupLogger setupLogger = SetupLogger.CreateForSession(session, "MigrateGreylistDbLogs");
            CustomActionData data = session.CustomActionData;
            string machineInstallDir = data["InstallDir"];
            string productInstallDir = data["MESInstallDir"];
            // For example, an MESInstallDir of C:\P gives C:\P\Data\greylistLogs, and an
            // InstallDir of C:\M gives C:\M\Antispam\Data\greylistLogs.
            string oldLogsDirectory = Path.Combine(productInstallDir, "Data", "greylistLogs");
            string machineLogsDirectory = Path.Combine(machineInstallDir, "Antispam", "Data", "greylistLogs");

            // If the old folder is missing, the method returns before the target folder is
            // created.
            if (!Directory.Exists(oldLogsDirectory))
            {
                // Old directory does not exist, there is nothing to migrate
                setupLogger.Info("Greylist DB logs folder not found [{0}]", oldLogsDirectory);
                return;
            }

            // Start migration
            setupLogger.Info("Greylist db migration ... starting");

            // Create target directory if it does not exist
            if (!Directory.Exists(machineLogsDirectory))
            {
                setupLogger.Info("Target Greylist DB logs folder not found [{0}], creating ...", machineLogsDirectory);
                // CreateDirectory also creates any missing parent folders, such as Antispam or
                // Data.
                Directory.CreateDirectory(machineLogsDirectory);
            }

            // Only files directly in the old folder are enumerated; subfolders and their contents
            // are not moved.
            foreach (var source in Directory.EnumerateFiles(oldLogsDirectory))
            {
                var fileName = Path.GetFileName(source);

                var destination = Path.Combine(machineLogsDirectory, fileName);

                // Move to new directory
                try
                {
                    setupLogger.Info("Moving [{0}] to [{1}]", source, destination);
                    // File.Move throws if a file of the same name is already in the target folder;
                    // such a file stays in the old folder.
                    File.Move(source, destination);
                }
                catch (Exception ex)
                {
                    setupLogger.Info("Moving [{0}] to [{1}] ... failed [{2}]", source, destination, ex);
                }
            }

            setupLogger.Info("Greylist db migration ... complete");
        }
    }
}
