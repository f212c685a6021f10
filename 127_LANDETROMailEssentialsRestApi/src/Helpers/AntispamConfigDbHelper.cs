/*
 * Reads and updates the greylisting settings stored in an Access database named config.mdb inside
 * a given product folder, using the Jet 4.0 OLE DB provider. The constructor fixes the database
 * path, and each method opens and disposes its own connection to it, so no connection state is
 * shared between calls. GetGreylistSettings maps the first row of the greylisting table to a
 * GreylistSettings object, turning database NULLs into null or false. UpdateGreylistSettings
 * writes the maintenance timestamps and whitelist flags back, but only when the table already
 * holds at least one row.
 */
using LANDETRO.MailEssentials.RestApi.Models;
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace LANDETRO.MailEssentials.RestApi.Helpers
{
    /// <summary>
    /// Helper class for reading and updating Anti-Spam settings in the MailEssentials config.mdb database
    /// </summary>
    public class AntispamConfigDbHelper
    {
        /// <summary>
        /// Full path of config.mdb, fixed at construction and reused by every connection string
        /// below.
        /// </summary>
        private readonly string _configDbPath;

        public AntispamConfigDbHelper(string meProductFolder)
        {
            // Path.Combine adds a separator only when needed, so a folder of "D:\ME" becomes
            // "D:\ME\config.mdb" with or without a trailing backslash.
            _configDbPath = Path.Combine(meProductFolder, "config.mdb");
        }

        /// <summary>
        /// Helper method to read the table schema of the Access database
        /// </summary>
        private void ListAllTables()
        {
            try
            {
                // The using block closes the connection on every exit path, including exceptions
                // from GetSchema.
                using (OleDbConnection connection = new OleDbConnection(string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", _configDbPath)))
                {
                    connection.Open();

                    // Get all tables
                    DataTable tables = connection.GetSchema("Tables");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets greylist settings from the database
        /// </summary>
        public GreylistSettings GetGreylistSettings()
        {
            try
            {
                using (OleDbConnection connection = new OleDbConnection(string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", _configDbPath)))
                {
                    connection.Open();

                    // The query has no WHERE clause, so only the first row the reader returns is
                    // used and any further rows are ignored.
                    var query = "SELECT greylist_db, lasttempmaintenance, lastauthmaintenance, useipwhitelist, useemailwhitelist FROM greylisting";

                    using (OleDbCommand command = new OleDbCommand(query, connection))
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        // When the table is empty, control falls through to the default settings
                        // returned after the try block.
                        if (reader.Read())
                        {
                            // Handle potential NULL values for lasttempmaintenance and lastauthmaintenance
                            object tempMaintenanceObj = reader["lasttempmaintenance"];
                            object authMaintenanceObj = reader["lastauthmaintenance"];
                            object useIpWhitelistObj = reader["useipwhitelist"];
                            object useEmailWhitelistObj = reader["useemailwhitelist"];
                            object greylistDbObj = reader["greylist_db"];

                            string greylistDbPath = null;
                            // Checking for DBNull keeps the path null, because Convert.ToString on
                            // DBNull.Value yields an empty string rather than null.
                            if (greylistDbObj != DBNull.Value)
                            {
                                greylistDbPath = Convert.ToString(greylistDbObj);
                            }

                            // A flag counts as enabled only when the stored number is exactly 1,
                            // so 1 gives true while 0, 2 or NULL all give false.
                            return new GreylistSettings
                            {
                                LastTempMaintenance = tempMaintenanceObj != DBNull.Value ? Convert.ToDateTime(tempMaintenanceObj) : (DateTime?)null,
                                LastAuthMaintenance = authMaintenanceObj != DBNull.Value ? Convert.ToDateTime(authMaintenanceObj) : (DateTime?)null,
                                UseIpWhitelist = useIpWhitelistObj != DBNull.Value && Convert.ToInt32(useIpWhitelistObj) == 1,
                                UseEmailWhitelist = useEmailWhitelistObj != DBNull.Value && Convert.ToInt32(useEmailWhitelistObj) == 1,
                                GreylistDatabasePath = greylistDbPath
                            };
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The bare rethrow keeps the original OLE DB stack trace for the caller.
                throw;
            }

            // Result for an empty greylisting table: no timestamps, both whitelists off and no
            // database path.
            return new GreylistSettings
            {
                LastTempMaintenance = null,
                LastAuthMaintenance = null,
                UseIpWhitelist = false,
                UseEmailWhitelist = false,
                GreylistDatabasePath = null
            };
        }

        /// <summary>
        /// Updates greylist maintenance timestamps and whitelist settings
        /// </summary>
        public void UpdateGreylistSettings(DateTime? lastTempMaintenance, DateTime? lastAuthMaintenance, bool useIpWhitelist, bool useEmailWhitelist)
        {
            try
            {
                using (OleDbConnection connection = new OleDbConnection(string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", _configDbPath)))
                {
                    connection.Open();

                    // First check if records exist
                    bool greylistExists = false;
                    // COUNT(*) decides whether to write at all. With zero rows the method returns
                    // without inserting anything, so settings can only change an existing row.
                    using (OleDbCommand checkCmd = new OleDbCommand("SELECT COUNT(*) FROM greylisting", connection))
                    {
                        int count = Convert.ToInt32(checkCmd.ExecuteScalar());
                        greylistExists = count > 0;
                    }

                    if (greylistExists)
                    {
                        // Without a WHERE clause every row in greylisting is updated. The
                        // greylist_db column is never written here.
                        using (OleDbCommand command = new OleDbCommand(@"UPDATE greylisting SET 
                                lasttempmaintenance = @LastTempMaintenance,
                                lastauthmaintenance = @LastAuthMaintenance,
                                useipwhitelist = @UseIpWhitelist,
                                useemailwhitelist = @UseEmailWhitelist", connection))
                        {
                            // OLE DB binds parameters by position, not by name, so these
                            // AddWithValue calls must stay in the same order as the placeholders
                            // in the UPDATE text. A null timestamp becomes DBNull, which clears
                            // the column.
                            command.Parameters.AddWithValue("@LastTempMaintenance", lastTempMaintenance ?? (object)DBNull.Value);
                            command.Parameters.AddWithValue("@LastAuthMaintenance", lastAuthMaintenance ?? (object)DBNull.Value);

                            // MS Access stores boolean as bytes (1 or 0) but uses Yes/No field format
                            int intUseIpWhitelist = useIpWhitelist ? 1 : 0;
                            int intUseEmailWhitelist = useEmailWhitelist ? 1 : 0;

                            // Writing 1 or 0 matches the exact "== 1" test in GetGreylistSettings,
                            // so true is stored as 1 and read back as true.
                            command.Parameters.AddWithValue("@UseIpWhitelist", intUseIpWhitelist);
                            command.Parameters.AddWithValue("@UseEmailWhitelist", intUseEmailWhitelist);

                            command.ExecuteNonQuery();
                        }

                    }
                }
            }
            catch (Exception)
            {
                // Errors from opening, counting or updating reach the caller unchanged.
                throw;
            }
        }
    }
}
