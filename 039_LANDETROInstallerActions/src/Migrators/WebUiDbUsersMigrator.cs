/*
 * Builds the web UI role file Usermanagement.xml in the MSECDATADIR folder. The file is loaded if
 * it exists, otherwise created. Each quarantine admin from the QuarantineAdmins table is then
 * added as QuarAdmin by resolving its email to a SID. Next the administrators group is made a
 * locked FullConfigAdmin, and the built-in administrators entry is corrected if it is already
 * there. The file is saved last. A failed row or a failed table read is logged, and the remaining
 * steps still run, so the administrator entries are always written.
 */
using System;
using System.Data.OleDb;
using System.IO;

using LANDETRO.Installer.Actions.Core;
using LANDETRO.Installer.Actions.Model;

using MailEssentials.Configuration;

using Microsoft.Deployment.WindowsInstaller;

namespace LANDETRO.Installer.Actions.Migrators
{
    /// <summary>
    /// Migrates the web ui db.
    /// </summary>
    class WebUiDbUsersMigrator : IMigrator
    {
        /// <summary>
        /// Executes the database migrations.
        /// </summary>
        /// <param name="session">Installer session</param>
        public void DoMigration(Session session)
        {
            SetupLogger setupLogger = SetupLogger.CreateForSession(session, "MigrateWebUiDbUsers");

            CustomActionData data = session.CustomActionData;
            string installDir = data["InstallDir"];
            string machineDataDir = data["MSECDATADIR"];

            // Get user mode
            bool isUserModeSetup = data["UserMode"] == "1";

            string userManagementFile = Path.Combine(machineDataDir, "Usermanagement.xml");

            UserManagement userManagement;
            // An existing file is loaded, so entries from earlier runs are kept and the roles
            // below are added on top of them.
            if (File.Exists(userManagementFile))
            {
                userManagement = UserManagement.Load(userManagementFile);
            }
            else
            {
                // First time setup, just create it
                userManagement = UserManagement.Create(isUserModeSetup);
            }

            using (IConfiguration configuration = Db.OpenConfiguration(session, installDir))
            {
                OleDbConnection oldDbConnection = configuration.GetAntispamConfDb();

                using (OleDbCommand cmd = oldDbConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM [QuarantineAdmins]";

                    try
                    {
                        // First query the quar admins list
                        using (OleDbDataReader reader = cmd.ExecuteReader())
                        {
                            // Read moves to the first row here, so the do-while body handles that
                            // row before the next Read; a plain while loop would skip it.
                            if (reader == null || !reader.Read())
                            {
                                // Nothing to query, no quarantine admins exist
                                setupLogger.Info("No quarantine admins found, none will be migrated");
                            }
                            else
                            do
                            {
                                // If Email or type is DBNull or of another type, the cast throws
                                // outside the inner try, so the outer catch stops the remaining
                                // rows.
                                string email = (string)reader["Email"];
                                int type = (int)reader["type"]; // This value does not exist in MailSecurityW
                                try
                                {
                                    // If the lookup throws for one address, the inner catch logs
                                    // it and the loop moves on to the next row.
                                    SecurityIdentifier securityIdentifier = Userlookup.LookupAccountSidByName(email);

                                    setupLogger.Info("Adding [{0}](sid: {1}) to quar admin user list", email, securityIdentifier.Value);
                                    userManagement.AddRole(securityIdentifier.Value, "QuarAdmin");
                                    // Only a type of 1 marks the entry as a group; any other value
                                    // leaves IsGroup unchanged.
                                    if (type == 1)
                                    {
                                        userManagement[securityIdentifier].IsGroup = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    setupLogger.Error("Failed to get SID for [{0}] (e: {1})", email, ex.Message);
                                }
                            } while (reader.Read());
                        }
                    }
                    catch (Exception ex)
                    {
                        // The quarantine admins added before the failure are kept, and the method
                        // goes on to the administrator steps below.
                        setupLogger.Error("Could not process quarantine admins list: {0}", ex);
                    }

                    // Add administrators group
                    {
                        // Add Administrators group
                        SecurityIdentifier administratorsGroupSid = Userlookup.GetAdministratorsGroup();
                        // The group is added and flagged as a group only when it has no entry yet,
                        // so an existing entry keeps its IsGroup value.
                        if (userManagement[administratorsGroupSid] == null)
                        {
                            setupLogger.Info("Adding default administrators group  ({0} - {1}) ", administratorsGroupSid.Name, administratorsGroupSid.Value);
                            userManagement.AddRole(administratorsGroupSid.Value, "FullConfigAdmin");
                            userManagement[administratorsGroupSid].IsGroup = true;
                        }
                        setupLogger.Info("Setting default administrators group to locked ({0} - {1})", administratorsGroupSid.Name, administratorsGroupSid.Value);
                        // Locked is set every time, even on an entry that already existed.
                        userManagement[administratorsGroupSid].Locked = true;

                        // replace whatever values were machined so far as we do want to enforce this one
                        setupLogger.Info("Setting default administrators group to Full Admin ({0} - {1})", administratorsGroupSid.Name, administratorsGroupSid.Value);
                        userManagement.AddRole(administratorsGroupSid.Value, "FullConfigAdmin");
                    }

                    // Special case for administrators vs builtin/administrators, because aliases makes this not SID perfect.
                    // The test config manager installer needs to match
                    {
                        var _builtinAdministrators = Userlookup.GetSecurityIdentifier(WellKnownSidType.WinBuiltinAdministratorsSid);
                        // This runs only when the built-in administrators SID already has an
                        // entry, so a new entry is never created here.
                        if (userManagement[_builtinAdministrators] != null)
                        {
                            // Added by old version from MEC from db.
                            setupLogger.Info("Updating builtin/administrators group to the correct status due to aliases in AD");
                            userManagement.AddRole(_builtinAdministrators.Value, "FullConfigAdmin");
                            userManagement[_builtinAdministrators].IsGroup = true;
                            userManagement[_builtinAdministrators].Locked = true;
                        }
                    }
                }
            }

            setupLogger.Info("saving user management file - {0}", userManagementFile);
            // The save happens after the configuration is disposed, and it runs even when the
            // quarantine admin query failed.
            userManagement.Save(userManagementFile);
            setupLogger.Info("saving user management file - done");
        }
    }
}
