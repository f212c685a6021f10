/*
 * Writes and reads rows of the smtp_config_history table over one OleDb connection supplied by the
 * caller. RecordChange inserts one row per change, RecordImport repeats it for every pair of a
 * dictionary, and CreateSnapshot inserts a set of rows that share one timestamp and the SNAPSHOT
 * change type. The readers map rows into SmtpConfigHistoryEntry objects, and GetAllHistory leaves
 * snapshot rows out. GetAllSnapshots, GetSnapshot and DeleteSnapshot find a snapshot by grouping
 * or matching on its shared timestamp. Argument checks throw before any query runs, while errors
 * inside a query are logged and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using MailEssentials.Logger;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Handles recording SMTP configuration changes to history
    /// </summary>
    public class SmtpConfigHistoryService
    {
        /// <summary>
        /// Marks rows written by CreateSnapshot. GetAllHistory filters these rows out and the
        /// snapshot queries select only them. The value is placed into the SQL text as a literal
        /// rather than a parameter, so it must not contain a single quote.
        /// </summary>
        const string SNAPSHOT_CHANGE_TYPE = "SNAPSHOT";

        /// <summary>
        /// The caller owns this connection. No method here opens, closes or disposes it, so it must
        /// already be open when any query method runs.
        /// </summary>
        readonly OleDbConnection _connection;
        static readonly ILogger Log = LogManager.GetLogger("SmtpConfigHistoryService");

        /// <summary>
        /// Initializes a new instance of the SmtpConfigHistoryService class
        /// </summary>
        /// <param name="connection">Database connection</param>
        public SmtpConfigHistoryService(OleDbConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            _connection = connection;
        }

        /// <summary>
        /// Records a configuration change to the history table
        /// </summary>
        /// <param name="key">Configuration key that changed</param>
        /// <param name="oldValue">Previous value (null for new entries)</param>
        /// <param name="newValue">New value (null for deletions)</param>
        /// <param name="user">User who made the change</param>
        /// <param name="changeType">Type of change</param>
        public void RecordChange(string key, string oldValue, string newValue, string user, string changeType)
        {
            // Key and change type are required. The old and new values may be null and are stored
            // as database NULL, and a null user is stored as an empty string.
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty", "key");

            if (string.IsNullOrEmpty(changeType))
                throw new ArgumentException("ChangeType cannot be null or empty", "changeType");

            try
            {
                using (OleDbCommand cmd = _connection.CreateCommand())
                {
                    // OleDb binds parameters by position, not by the @ names. The Add calls below
                    // must therefore stay in the same order as the VALUES list.
                    cmd.CommandText = @"INSERT INTO [smtp_config_history] 
                                      ([config_key], [old_value], [new_value], [changed_date], [changed_by], [change_type]) 
                                      VALUES (@key, @oldValue, @newValue, @changedDate, @changedBy, @changeType)";

                    cmd.Parameters.Add("@key", OleDbType.VarChar).Value = key;
                    cmd.Parameters.Add("@oldValue", OleDbType.VarChar).Value = (object)oldValue ?? DBNull.Value;
                    cmd.Parameters.Add("@newValue", OleDbType.VarChar).Value = (object)newValue ?? DBNull.Value;
                    // The local time is taken for each call, so every row gets its own timestamp.
                    // CreateSnapshot instead shares one value across all of its rows.
                    cmd.Parameters.Add("@changedDate", OleDbType.Date).Value = DateTime.Now;
                    cmd.Parameters.Add("@changedBy", OleDbType.VarChar).Value = user ?? string.Empty;
                    cmd.Parameters.Add("@changeType", OleDbType.VarChar).Value = changeType;

                    cmd.ExecuteNonQuery();
                }

                Log.Info("SMTP config history recorded: {0} - {1} -> {2} ({3}) by {4}", 
                        key, oldValue ?? "null", newValue ?? "null", changeType, user);
            }
            catch (OleDbException ex)
            {
                // The bare throw keeps the original exception and stack trace. The caller still
                // sees the OleDbException after it has been logged here.
                Log.Error("Database error recording SMTP configuration history for key '{0}': {1}", key, ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error recording SMTP configuration history for key '{0}': {1}", key, ex);
                throw;
            }
        }

        /// <summary>
        /// Records initial import of configuration (INITIAL_IMPORT type)
        /// Creates one history entry per configuration key
        /// </summary>
        /// <param name="config">Configuration dictionary from database</param>
        /// <param name="user">User who performed the import</param>
        public void RecordImport(Dictionary<string, string> config, string user)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            try
            {
                // Each pair becomes its own INITIAL_IMPORT row through RecordChange, so the rows
                // get separate timestamps. An exception stops the loop at the failing key and is
                // logged first by RecordChange and then by this method. An empty dictionary writes
                // nothing but still logs a count of 0.
                foreach (KeyValuePair<string, string> entry in config)
                {
                    // For initial imports, old_value is NULL, new_value is the DB value
                    RecordChange(entry.Key, null, entry.Value, user, "INITIAL_IMPORT");
                }

                Log.Info("SMTP config initial import recorded: {0} entries by {1}", config.Count, user);
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error recording SMTP configuration import: {0}", ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error recording SMTP configuration import: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets a specific history entry by ID
        /// </summary>
        public SmtpConfigHistoryEntry GetHistoryEntry(int historyId)
        {
            try
            {
                using (OleDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = @"SELECT [change_id], [config_key], [old_value], [new_value], 
                                      [changed_date], [changed_by], [change_type] 
                                      FROM [smtp_config_history] 
                                      WHERE [change_id] = @historyId";

                    cmd.Parameters.Add("@historyId", OleDbType.Integer).Value = historyId;

                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        // Only the first matching row is mapped. If no row matches, control leaves
                        // the using blocks and reaches the null return below.
                        if (reader != null && reader.Read())
                        {
                            // The id and date are converted without a DBNull check, so a NULL
                            // there makes Convert throw InvalidCastException. A NULL config_key
                            // becomes an empty string through ToString. The remaining text columns
                            // map DBNull to null.
                            return new SmtpConfigHistoryEntry
                            {
                                ChangeId = Convert.ToInt32(reader["change_id"]),
                                ConfigKey = reader["config_key"].ToString(),
                                OldValue = reader["old_value"] == DBNull.Value ? null : reader["old_value"].ToString(),
                                NewValue = reader["new_value"] == DBNull.Value ? null : reader["new_value"].ToString(),
                                ChangedDate = Convert.ToDateTime(reader["changed_date"]),
                                ChangedBy = reader["changed_by"] == DBNull.Value ? null : reader["changed_by"].ToString(),
                                ChangeType = reader["change_type"] == DBNull.Value ? null : reader["change_type"].ToString()
                            };
                        }
                    }
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error retrieving history entry {0}: {1}", historyId, ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error retrieving history entry {0}: {1}", historyId, ex);
                throw;
            }

            // Reached only when no row had the given change_id. A missing ID is reported as null
            // rather than as an exception.
            return null;
        }

        /// <summary>
        /// Retrieves the history of changes for a specific configuration key
        /// </summary>
        public List<SmtpConfigHistoryEntry> GetHistory(string key, int limit = 100)
        {
            // Unlike GetHistoryCount, an empty key throws here instead of returning an empty
            // result.
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty", "key");

            List<SmtpConfigHistoryEntry> entries = new List<SmtpConfigHistoryEntry>();

            try
            {
                using (OleDbCommand cmd = _connection.CreateCommand())
                {
                    // limit is an int added directly into the TOP clause rather than passed as a
                    // parameter. Rows come back newest first, so limit 100 on a key with 250 rows
                    // returns the 100 most recent. SNAPSHOT rows for the key are included, because
                    // there is no change-type filter here.
                    cmd.CommandText = @"SELECT TOP " + limit + @" [change_id], [config_key], [old_value], [new_value], 
                                      [changed_date], [changed_by], [change_type] 
                                      FROM [smtp_config_history] 
                                      WHERE [config_key] = @key 
                                      ORDER BY [changed_date] DESC";

                    cmd.Parameters.Add("@key", OleDbType.VarChar).Value = key;

                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader != null && reader.Read())
                        {
                            entries.Add(new SmtpConfigHistoryEntry
                            {
                                ChangeId = Convert.ToInt32(reader["change_id"]),
                                ConfigKey = reader["config_key"].ToString(),
                                OldValue = reader["old_value"] == DBNull.Value ? null : reader["old_value"].ToString(),
                                NewValue = reader["new_value"] == DBNull.Value ? null : reader["new_value"].ToString(),
                                ChangedDate = Convert.ToDateTime(reader["changed_date"]),
                                ChangedBy = reader["changed_by"] == DBNull.Value ? null : reader["changed_by"].ToString(),
                                ChangeType = reader["change_type"] == DBNull.Value ? null : reader["change_type"].ToString()
                            });
                        }
                    }
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error retrieving SMTP configuration history for key '{0}': {1}", key, ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error retrieving SMTP configuration history for key '{0}': {1}", key, ex);
                throw;
            }

            return entries;
        }

        /// <summary>
        /// Retrieves all configuration history with optional date filtering
        /// </summary>
        public List<SmtpConfigHistoryEntry> GetAllHistory(int limit = 100, DateTime? startDate = null, 
                                                        DateTime? endDate = null, string user = null, 
                                                        string changeType = null)
        {
            List<SmtpConfigHistoryEntry> entries = new List<SmtpConfigHistoryEntry>();

            try
            {
                // The conditions and parameters lists grow in step, so the Nth ? placeholder lines
                // up with the Nth parameter. OleDb matches them only by that position.
                List<string> conditions = new List<string>();
                List<OleDbParameter> parameters = new List<OleDbParameter>();

                // Exclude SNAPSHOT records from regular history view
                conditions.Add(string.Format("[change_type] <> '{0}'", SNAPSHOT_CHANGE_TYPE));

                // Both date bounds are inclusive. For example, a start and end set to the same
                // instant match only rows stamped at exactly that time.
                if (startDate.HasValue)
                {
                    conditions.Add("[changed_date] >= ?");
                    parameters.Add(new OleDbParameter { OleDbType = OleDbType.Date, Value = startDate.Value });
                }

                if (endDate.HasValue)
                {
                    conditions.Add("[changed_date] <= ?");
                    parameters.Add(new OleDbParameter { OleDbType = OleDbType.Date, Value = endDate.Value });
                }

                // For both user and changeType, an empty string counts as no filter, the same as
                // null.
                if (!string.IsNullOrEmpty(user))
                {
                    conditions.Add("[changed_by] = ?");
                    parameters.Add(new OleDbParameter { OleDbType = OleDbType.VarChar, Value = user });
                }

                if (!string.IsNullOrEmpty(changeType))
                {
                    conditions.Add("[change_type] = ?");
                    parameters.Add(new OleDbParameter { OleDbType = OleDbType.VarChar, Value = changeType });
                }

                // The conditions are joined with AND. For example, a start date and a user give
                // WHERE [change_type] <> 'SNAPSHOT' AND [changed_date] >= ? AND [changed_by] = ?.
                // Under SQL comparison rules, rows whose change_type is NULL fail the <> test and
                // are never returned.
                string whereClause = conditions.Count > 0 ? "WHERE " + string.Join(" AND ", conditions) : "";

                using (OleDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = @"SELECT TOP " + limit + @" [change_id], [config_key], [old_value], [new_value], 
                                                     [changed_date], [changed_by], [change_type] 
                                                     FROM [smtp_config_history] 
                                                     " + whereClause + @"
                                                     ORDER BY [changed_date] DESC";

                    // The parameters are added in list order, which keeps them aligned with the
                    // placeholders built above.
                    foreach (OleDbParameter param in parameters)
                    {
                        cmd.Parameters.Add(param);
                    }

                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader != null && reader.Read())
                        {
                            entries.Add(new SmtpConfigHistoryEntry
                            {
                                ChangeId = Convert.ToInt32(reader["change_id"]),
                                ConfigKey = reader["config_key"].ToString(),
                                OldValue = reader["old_value"] == DBNull.Value ? null : reader["old_value"].ToString(),
                                NewValue = reader["new_value"] == DBNull.Value ? null : reader["new_value"].ToString(),
                                ChangedDate = Convert.ToDateTime(reader["changed_date"]),
                                ChangedBy = reader["changed_by"] == DBNull.Value ? null : reader["changed_by"].ToString(),
                                ChangeType = reader["change_type"] == DBNull.Value ? null : reader["change_type"].ToString()
                            });
                        }
                    }
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error retrieving all SMTP configuration history: {0}", ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error retrieving all SMTP configuration history: {0}", ex);
                throw;
            }

            return entries;
        }

        /// <summary>
        /// Gets the count of history entries for a specific key
        /// </summary>
        public int GetHistoryCount(string key)
        {
            // A null or empty key returns 0 without touching the database.
            if (string.IsNullOrEmpty(key))
                return 0;

            try
            {
                using (OleDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM [smtp_config_history] WHERE [config_key] = @key";
                    cmd.Parameters.Add("@key", OleDbType.VarChar).Value = key;

                    // COUNT(*) normally yields a number. The null and DBNull checks fall back to 0
                    // if the provider returns nothing.
                    object result = cmd.ExecuteScalar();
                    if (result == null || result == DBNull.Value)
                        return 0;
                    
                    return Convert.ToInt32(result);
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error getting SMTP configuration history count for key '{0}': {1}", key, ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error getting SMTP configuration history count for key '{0}': {1}", key, ex);
                throw;
            }
        }

        /// <summary>
        /// Creates a snapshot of the current SMTP configuration
        /// </summary>
        /// <param name="user">User creating the snapshot</param>
        /// <returns>The time of the snapshot</returns>
        /// <exception cref="InvalidOperationException">Thrown when config table is empty or missing</exception>
        /// <exception cref="OleDbException">Thrown when database operation fails</exception>
        public DateTime CreateSnapshot(string user)
        {
            // The user is required here, whereas RecordChange accepts a null user.
            if (string.IsNullOrEmpty(user))
                throw new ArgumentException("User cannot be null or empty", "user");

            try
            {
                // Read current configuration from database
                var repository = new SmtpConfigRepository(_connection);
                // The repository reads over the same connection. A null or empty result aborts the
                // method before any row is written.
                var currentConfig = repository.GetAllConfig();
                
                if (currentConfig == null || currentConfig.Count == 0)
                {
                    Log.Warn("No configuration found to snapshot");
                    throw new InvalidOperationException("No configuration available to create snapshot");
                }

                // Get a single timestamp for all snapshot entries
                DateTime snapshotTime = DateTime.Now;
                // Counts the inserted rows for the log message only. The method returns the
                // timestamp, not this count.
                int snapshotEntryCount = 0;

                // Create history entries for each config value with the same timestamp
                using (OleDbCommand cmd = _connection.CreateCommand())
                {
                    // One command is prepared and then run once per entry. Only the key and value
                    // parameters change between runs, while the date, user and type stay fixed.
                    // All rows therefore share snapshotTime, which GetAllSnapshots groups by and
                    // GetSnapshot and DeleteSnapshot match on.
                    cmd.CommandText = @"INSERT INTO [smtp_config_history] 
                                      ([config_key], [old_value], [new_value], [changed_date], [changed_by], [change_type]) 
                                      VALUES (@key, NULL, @newValue, @changedDate, @changedBy, @changeType)";

                    var keyParam = cmd.Parameters.Add("@key", OleDbType.VarChar);
                    var valueParam = cmd.Parameters.Add("@newValue", OleDbType.VarChar);
                    cmd.Parameters.Add("@changedDate", OleDbType.Date).Value = snapshotTime;
                    cmd.Parameters.Add("@changedBy", OleDbType.VarChar).Value = user;
                    cmd.Parameters.Add("@changeType", OleDbType.VarChar).Value = SNAPSHOT_CHANGE_TYPE;

                    foreach (var config in currentConfig)
                    {
                        keyParam.Value = config.Key;
                        // A null value is stored as an empty string, so GetSnapshot later returns
                        // empty text for it rather than null.
                        valueParam.Value = config.Value ?? string.Empty;
                        cmd.ExecuteNonQuery();
                        snapshotEntryCount++;
                    }
                }

                Log.Info("Created snapshot with {0} entries at {1} by {2}", snapshotEntryCount, snapshotTime, user);
                return snapshotTime;
            }
            catch (InvalidOperationException ex)
            {
                // The empty-configuration case reaches this handler after the warning above, so it
                // is logged twice before being rethrown.
                Log.Error("No configuration found to snapshot: {0}", ex);
                throw;
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error creating snapshot: {0}", ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error creating snapshot: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets all snapshots in the history table
        /// </summary>
        /// <param name="limit">Maximum number of snapshots to retrieve</param>
        /// <returns>List of snapshot information (date and user)</returns>
        public List<SnapshotInfo> GetAllSnapshots(int limit = 100)
        {
            var snapshots = new List<SnapshotInfo>();

            try
            {
                using (OleDbCommand cmd = _connection.CreateCommand())
                {
                    // Rows are grouped by timestamp and user, so each snapshot becomes one
                    // SnapshotInfo whose EntryCount comes from COUNT(*). TOP counts groups, not
                    // rows: limit 10 returns the ten newest snapshots.
                    cmd.CommandText = string.Format(@"SELECT TOP {0} 
                                                     [changed_date], 
                                                     [changed_by],
                                                     COUNT(*) as entry_count
                                                     FROM [smtp_config_history] 
                                                     WHERE [change_type] = '{1}'
                                                     GROUP BY [changed_date], [changed_by]
                                                     ORDER BY [changed_date] DESC",
                                                     limit, SNAPSHOT_CHANGE_TYPE);

                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader != null && reader.Read())
                        {
                            snapshots.Add(new SnapshotInfo
                            {
                                SnapshotDate = Convert.ToDateTime(reader["changed_date"]),
                                CreatedBy = reader["changed_by"].ToString(),
                                EntryCount = Convert.ToInt32(reader["entry_count"])
                            });
                        }
                    }
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error retrieving snapshots: {0}", ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error retrieving snapshots: {0}", ex);
                throw;
            }

            return snapshots;
        }

        /// <summary>
        /// Gets all configuration values from a specific snapshot
        /// </summary>
        /// <param name="snapshotDate">The date/time of the snapshot</param>
        /// <returns>Dictionary of configuration key-value pairs from the snapshot</returns>
        public Dictionary<string, string> GetSnapshot(DateTime snapshotDate)
        {
            // Keys are compared ignoring case. If two rows differ only in case, the row read later
            // overwrites the earlier one, and rows arrive sorted by config_key.
            var config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                using (OleDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = string.Format(@"SELECT [config_key], [new_value] 
                                      FROM [smtp_config_history] 
                                      WHERE [change_type] = '{0}' 
                                      AND [changed_date] >= @startDate
                                      AND [changed_date] < @endDate
                                      ORDER BY [config_key]",
                                      SNAPSHOT_CHANGE_TYPE);

                    // The match is a half-open one-second window rather than exact equality. For
                    // example, a snapshotDate of 10:15:30.000 matches rows from 10:15:30.000 up to
                    // but not including 10:15:31.000. Two snapshots stamped inside the same window
                    // are read together.
                    cmd.Parameters.Add("@startDate", OleDbType.Date).Value = snapshotDate;
                    cmd.Parameters.Add("@endDate", OleDbType.Date).Value = snapshotDate.AddSeconds(1);

                    using (OleDbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader != null && reader.Read())
                        {
                            string key = reader["config_key"].ToString();
                            string value = reader["new_value"] == DBNull.Value ? null : reader["new_value"].ToString();
                            config[key] = value;
                        }
                    }
                }

                Log.Info("Retrieved snapshot from {0} with {1} entries", snapshotDate, config.Count);
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error retrieving snapshot from {0}: {1}", snapshotDate, ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error retrieving snapshot from {0}: {1}", snapshotDate, ex);
                throw;
            }

            // A snapshot with no matching rows yields an empty dictionary, not an exception.
            return config;
        }

        /// <summary>
        /// Deletes a snapshot from the history table
        /// </summary>
        /// <param name="snapshotDate">The date/time of the snapshot to delete</param>
        /// <returns>True if deletion was successful</returns>
        public bool DeleteSnapshot(DateTime snapshotDate)
        {
            try
            {
                using (OleDbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = string.Format(@"DELETE FROM [smtp_config_history] 
                                      WHERE [change_type] = '{0}' 
                                      AND [changed_date] >= @startDate
                                      AND [changed_date] < @endDate",
                                      SNAPSHOT_CHANGE_TYPE);

                    // Uses the same one-second window as GetSnapshot, so it removes exactly the
                    // rows that GetSnapshot would return for this date.
                    cmd.Parameters.Add("@startDate", OleDbType.Date).Value = snapshotDate;
                    cmd.Parameters.Add("@endDate", OleDbType.Date).Value = snapshotDate.AddSeconds(1);

                    int deletedCount = cmd.ExecuteNonQuery();
                    Log.Info("Deleted snapshot from {0} ({1} entries removed)", snapshotDate, deletedCount);
                    // False means no SNAPSHOT row fell inside the window. A missing snapshot is
                    // not treated as an error.
                    return deletedCount > 0;
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error deleting snapshot from {0}: {1}", snapshotDate, ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error deleting snapshot from {0}: {1}", snapshotDate, ex);
                throw;
            }
        }
    }

    /// <summary>
    /// Represents information about a configuration snapshot
    /// </summary>
    public class SnapshotInfo
    {
        /// <summary>
        /// Gets or sets the date and time of the snapshot
        /// </summary>
        public DateTime SnapshotDate { get; set; }

        /// <summary>
        /// Gets or sets the user who created the snapshot
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the number of configuration entries in the snapshot
        /// </summary>
        public int EntryCount { get; set; }

        /// <summary>
        /// Gets the display text for the snapshot entry
        /// </summary>
        public string DisplayName
        {
            // Formats the time to whole seconds on a 24-hour clock.
            get { return string.Format("Snapshot - {0:yyyy-MM-dd HH:mm:ss}", SnapshotDate); }
        }
    }

    /// <summary>
    /// Represents a configuration history entry
    /// </summary>
    public class SmtpConfigHistoryEntry
    {
        /// <summary>
        /// Gets or sets the history entry ID
        /// </summary>
        public int ChangeId { get; set; }

        /// <summary>
        /// Gets or sets the configuration key that changed
        /// </summary>
        public string ConfigKey { get; set; }

        /// <summary>
        /// Gets or sets the previous value (null for new entries)
        /// </summary>
        public string OldValue { get; set; }

        /// <summary>
        /// Gets or sets the new value (null for deletions)
        /// </summary>
        public string NewValue { get; set; }

        /// <summary>
        /// Gets or sets the date and time of the change
        /// </summary>
        public DateTime ChangedDate { get; set; }

        /// <summary>
        /// Gets or sets the user who made the change
        /// </summary>
        public string ChangedBy { get; set; }

        /// <summary>
        /// Gets or sets the type of change
        /// </summary>
        public string ChangeType { get; set; }
    }
}
