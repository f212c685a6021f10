/*
 * Renames four tables in a SQL Server Compact control-list database whose path comes from
 * CustomActionData key ControlListDb. All renames share one open connection and run in the list's
 * order, each as its own sp_rename command. One try block wraps the whole loop, so the first
 * failure stops the remaining renames, while the renames already done stay in effect. A missing
 * file or any exception is logged, and the method returns without throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;

using LANDETRO.Installer.Actions.Core;
using Microsoft.Deployment.WindowsInstaller;

namespace LANDETRO.Installer.Actions.Migrators
{
    /// <summary>
    /// Migrates/Renames tables to new names
    /// </summary>
    class PwlblDbMigrator : IMigrator
    {
        /// <summary>
        /// Do the migration
        /// </summary> 
        /// <param name="session">Installer session</param>
        public void DoMigration(Session session)
        {
            var setupLogger = SetupLogger.CreateForSession(session, "MigratePwlblDb");
            setupLogger.Info("MigratePwlblDb() >>");

            // Get the control list DB from CA Data
            var controlListDbPath = session.CustomActionData["ControlListDb"];
            setupLogger.Info("Control List DB: {0}", controlListDbPath);

            // Make sure the file exist
            if (!File.Exists(controlListDbPath))
            {
                setupLogger.Error("Control Lists DB not found, migration not done ....");
                // The exit marker is logged on this early return and again at the end, so every
                // run shows a matching pair.
                setupLogger.Info("MigratePwlblDb() <<");
                return;
            }

            // Open the db connection and execute query
            try
            {
                using (var connection = new SqlCeConnection($"Data Source={controlListDbPath};"))
                {
                    connection.Open();

                    // Old names are the keys and new names the values; for example, the first
                    // entry produces the command sp_rename 'Users', 'PWLBL_Users';.
                    var tablesToRename =
                        new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("Users", "PWLBL_Users"),
                            new KeyValuePair<string, string>("Emails", "PWLBL_Emails"),
                            new KeyValuePair<string, string>("BlackList", "PersonalBlackList"),
                            new KeyValuePair<string, string>("WhiteList", "PersonalWhiteList")
                        };

                    foreach (var table in tablesToRename)
                    {
                        using (var command = connection.CreateCommand())
                        {
                            // ReSharper disable twice StringLiteralTypo
                            command.CommandText = $"sp_rename '{table.Key}', '{table.Value}';";
                            setupLogger.Info("Executing: {0}", command.CommandText);
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception is logged here; no rename is undone.
                setupLogger.Error("Error while migrating pwlbl db: {0}", ex);
            }
            setupLogger.Info("MigratePwlblDb() <<");
        }
    }
}
