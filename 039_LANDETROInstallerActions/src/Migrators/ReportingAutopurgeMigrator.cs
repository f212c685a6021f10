/*
 * Copies the reporting retention settings from the antispam configuration database into the
 * configuration's ReportingAutoPurge settings. Only the row with id 1 of the dledb table is read.
 * If there is no such row, nothing is changed. Read or cast errors are logged with the message
 * only and are not rethrown.
 */
using System;

using Microsoft.Deployment.WindowsInstaller;
using LANDETRO.Installer.Actions.Core;
using MailEssentials.Configuration;

namespace LANDETRO.Installer.Actions.Migrators
{
    /// <summary>
    /// Migrates reporting autopurge settings
    /// </summary>
    class ReportingAutopurgeMigrator : IMigrator
    {
        /// <summary>
        /// Does the migration.
        /// </summary>
        /// <param name="session">The session.</param>
        public void DoMigration(Session session)
        {
            CustomActionData data = session.CustomActionData;

            SetupLogger setupLogger = SetupLogger.CreateForSession(session, "MigRepAutoPurge");
            
            string installDir = data["InstallDir"];
            
            using (IConfiguration config = Db.OpenConfiguration(session, installDir))
            {
                OleDbConnection oldDbConnection = config.GetAntispamConfDb();

                try
                {
                    using (OleDbCommand cmd = oldDbConnection.CreateCommand())
                    {
                        cmd.CommandText = "SELECT [EnableRetention], [RetentionPeriod] FROM [dledb] WHERE [id]=1";
                        using (OleDbDataReader reader = cmd.ExecuteReader())
                        {
                            setupLogger.Info("Reading reporting autopurge settings from AS db");
                            if (reader != null && reader.Read())
                            {
                                // Both casts need the columns to hold Int32 values; a DBNull or
                                // other type throws and is caught below.
                                int retentionEnabled = (int)reader["EnableRetention"];
                                int retentionPeriod = (int)reader["RetentionPeriod"];

                                // Only the value 1 enables purging; 0 or any other number disables
                                // it.
                                config.ReportingAutoPurge.Enabled = retentionEnabled == 1;
                                // minimum 1 day
                                config.ReportingAutoPurge.Period = Math.Max(retentionPeriod, 1);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    setupLogger.Error("Could not migrate reporting autopurge ({0})", ex.Message);
                }
            }
        }
    }
}
