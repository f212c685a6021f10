/*
 * Restores SMTP configuration stored in a database from its change history, either one field at a
 * time or as a whole configuration. The whole configuration is rebuilt by replaying history rows
 * up to a change id or a date. The whole-configuration paths read the live settings into a
 * case-insensitive table, write every live key into the history as a backup, then apply the target
 * through PerformRollback. PerformRollback sets differing keys, deletes extra ones and records
 * each step as a new history row. Public methods catch their own exceptions and report failure
 * through the returned result or a false value, while the private readers and the backup helper
 * log and rethrow so those catches see the error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using MailEssentials.Logger;

namespace MailEssentials.Configuration.Sections
{
    public class SmtpConfigRollbackService
    {
        private static readonly ILogger Log = LogManager.GetLogger("SmtpConfigRollbackService");
        private readonly OleDbConnection _connection;
        private readonly SmtpConfigHistoryService _historyService;
        private readonly SmtpConfigRepository _repository;

        public SmtpConfigRollbackService(OleDbConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            _connection = connection;
            // The history service and repository are both built over the one connection passed in,
            // so every read and write in this class goes through that connection.
            _historyService = new SmtpConfigHistoryService(connection);
            _repository = new SmtpConfigRepository(connection);
        }

        /// <summary>
        /// Undoes one recorded change. It looks up the history row, and if the live value of its
        /// key differs from the row's old value, it writes that old value back, or deletes the key
        /// when the old value is null. For example, a row that changed hostname from mx1 to mx2,
        /// with mx2 still live, writes mx1 and reports one key restored.
        /// </summary>
        public RollbackResult RollbackSingleField(int historyId, string user, string reason)
        {
            var result = new RollbackResult();

            try
            {
                Log.Info("Starting per-field rollback for history ID {0} by user {1}", historyId, user);

                var historyEntry = _historyService.GetHistoryEntry(historyId);
                if (historyEntry == null)
                {
                    result.Success = false;
                    result.Message = $"Could not find history entry with ID {historyId}";
                    result.Errors.Add(result.Message);
                    return result;
                }

                // Only rollback what changed - the old value of that specific field
                string fieldKey = historyEntry.ConfigKey;
                string oldValue = historyEntry.OldValue;

                // Get current value
                string currentValue = _repository.GetConfig(fieldKey);

                // Only restore if values differ
                if (currentValue == oldValue)
                {
                    result.Success = true;
                    result.Message = $"Setting '{fieldKey}' is already at the target value";
                    result.KeysUnchanged = 1;
                    return result;
                }

                // Restore old value directly to database
                if (oldValue == null)
                {
                    // A null old value is restored by removing the key, so it ends up absent
                    // rather than holding an empty string.
                    _repository.DeleteConfig(fieldKey, user);
                }
                else
                {
                    // Values are always written with the type tag string, whatever they hold.
                    _repository.SetConfig(fieldKey, oldValue, "string", user);
                }

                result.Success = true;
                result.KeysRestored = 1;
                result.Message = $"Successfully restored '{fieldKey}' from '{currentValue ?? "(null)"}' to '{oldValue ?? "(null)"}'";
                Log.Info("Per-field rollback completed. Restored {0}: {1} -> {2}",
                    fieldKey, currentValue, oldValue);

                return result;
            }
            catch (Exception ex)
            {
                // Any exception from the lookup or the write ends here as a failed result and is
                // not rethrown, so callers must check Success.
                Log.Error("Error during per-field rollback for history ID {0}: {1}", historyId, ex);
                result.Success = false;
                result.Message = $"Rollback failed: {ex.Message}";
                result.Errors.Add(ex.Message);
                return result;
            }
        }

        /// <summary>
        /// Rebuilds the configuration as it stood after history row historyId, backs up the live
        /// values, then makes the live store match. An empty rebuild counts as failure, so a
        /// history point with no surviving keys cannot be used to clear the configuration.
        /// </summary>
        [Obsolete("Use RollbackSingleField for per-field rollback or snapshot restore for full config")]
        public RollbackResult RollbackToHistoryId(int historyId, string user, string reason)
        {
            var result = new RollbackResult();

            try
            {
                Log.Info("Starting rollback to history ID {0} by user {1}", historyId, user);

                var targetConfig = GetConfigurationAtHistoryPoint(historyId);
                if (targetConfig == null || targetConfig.Count == 0)
                {
                    result.Success = false;
                    result.Message = $"Could not find configuration at history ID {historyId}";
                    result.Errors.Add(result.Message);
                    return result;
                }

                var currentConfig = _repository.GetAllConfig();
                // Live values are copied into a case-insensitive table so their keys match the
                // rebuilt target regardless of letter case; if two live keys differ only in case,
                // the later one wins.
                var currentConfigHash = new Hashtable(StringComparer.OrdinalIgnoreCase);
                foreach (var kvp in currentConfig)
                {
                    currentConfigHash[kvp.Key] = kvp.Value;
                }

                // The backup runs before any configuration key is changed. It rethrows on error,
                // so a failed backup lands in the catch below. Its rows are appended to the same
                // history table the rebuild reads.
                var backupHistoryId = CreateRollbackBackup(currentConfigHash, user, $"Backup before rollback to history {historyId}");
                // PerformRollback returns a new result that replaces the one created above, and
                // the backup's history id is copied onto it for the caller.
                result = PerformRollback(currentConfigHash, targetConfig, user, reason);
                result.BackupHistoryId = backupHistoryId;

                if (result.Success)
                {
                    Log.Info("Rollback to history ID {0} completed successfully. Keys restored: {1}",
                        historyId, result.KeysRestored);
                }
                else
                {
                    Log.Error("Rollback to history ID {0} failed: {1}", historyId, result.Message);
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Error("Error during rollback to history ID {0}: {1}", historyId, ex);
                result.Success = false;
                result.Message = $"Rollback failed: {ex.Message}";
                result.Errors.Add(ex.Message);
                return result;
            }
        }

        /// <summary>
        /// Follows the same steps as RollbackToHistoryId, but the target is rebuilt from history
        /// rows dated at or before targetDate. Unlike that method, it logs only exceptions and not
        /// the outcome of PerformRollback.
        /// </summary>
        public RollbackResult RollbackToDateTime(DateTime targetDate, string user, string reason)
        {
            var result = new RollbackResult();

            try
            {
                Log.Info("Starting rollback to date {0} by user {1}", targetDate, user);

                var targetConfig = GetConfigurationAtDateTime(targetDate);
                if (targetConfig == null || targetConfig.Count == 0)
                {
                    result.Success = false;
                    result.Message = $"Could not reconstruct configuration at {targetDate}";
                    result.Errors.Add(result.Message);
                    return result;
                }

                var currentConfig = _repository.GetAllConfig();
                var currentConfigHash = new Hashtable(StringComparer.OrdinalIgnoreCase);
                foreach (var kvp in currentConfig)
                {
                    currentConfigHash[kvp.Key] = kvp.Value;
                }

                var backupHistoryId = CreateRollbackBackup(currentConfigHash, user, $"Backup before rollback to {targetDate}");
                result = PerformRollback(currentConfigHash, targetConfig, user, reason);
                result.BackupHistoryId = backupHistoryId;

                return result;
            }
            catch (Exception ex)
            {
                Log.Error("Error during rollback to date {0}: {1}", targetDate, ex);
                result.Success = false;
                result.Message = $"Rollback failed: {ex.Message}";
                result.Errors.Add(ex.Message);
                return result;
            }
        }

        /// <summary>
        /// Describes, without writing anything, what a rollback to historyId would do to each key.
        /// It covers the union of live and target keys, merged case-insensitively and sorted, with
        /// each key marked No Change, Will Remove, Will Add or Will Restore. Errors come back as a
        /// single row keyed ERROR instead of an exception.
        /// </summary>
        public List<ConfigComparisonItem> PreviewRollback(int historyId)
        {
            var comparison = new List<ConfigComparisonItem>();

            try
            {
                var targetConfig = GetConfigurationAtHistoryPoint(historyId);
                if (targetConfig == null)
                {
                    comparison.Add(new ConfigComparisonItem
                    {
                        Key = "ERROR",
                        CurrentValue = "Could not find configuration at history point",
                        IniValue = "",
                        Action = "Error",
                        FinalValue = ""
                    });
                    return comparison;
                }

                var currentConfig = _repository.GetAllConfig();
                var currentConfigHash = new Hashtable(StringComparer.OrdinalIgnoreCase);
                foreach (var kvp in currentConfig)
                {
                    currentConfigHash[kvp.Key] = kvp.Value;
                }

                var allKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var key in currentConfigHash.Keys)
                {
                    if (key is string strKey) allKeys.Add(strKey);
                }
                foreach (var key in targetConfig.Keys)
                {
                    if (key is string strKey) allKeys.Add(strKey);
                }

                // OrderBy without a comparer uses the default culture-aware string ordering.
                foreach (var key in allKeys.OrderBy(k => k))
                {
                    var item = new ConfigComparisonItem
                    {
                        Key = key,
                        CurrentValue = currentConfigHash.ContainsKey(key) ? currentConfigHash[key]?.ToString() : null,
                        IniValue = targetConfig.ContainsKey(key) ? targetConfig[key]?.ToString() : null
                    };

                    // The checks run in this order, and an empty string counts like a missing
                    // value. Live x with no target gives Will Remove, no live value with target y
                    // gives Will Add, and live x with target y gives Will Restore. Unlike
                    // RollbackToHistoryId, an empty target is previewed rather than rejected, so
                    // every live key then shows Will Remove.
                    if (item.CurrentValue == item.IniValue)
                    {
                        item.Action = "No Change";
                        item.FinalValue = item.CurrentValue;
                    }
                    else if (string.IsNullOrEmpty(item.IniValue))
                    {
                        item.Action = "Will Remove";
                        item.FinalValue = "";
                    }
                    else if (string.IsNullOrEmpty(item.CurrentValue))
                    {
                        item.Action = "Will Add";
                        item.FinalValue = item.IniValue;
                    }
                    else
                    {
                        item.Action = "Will Restore";
                        item.FinalValue = item.IniValue;
                    }

                    comparison.Add(item);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error previewing rollback for history ID {0}: {1}", historyId, ex);
                comparison.Add(new ConfigComparisonItem
                {
                    Key = "ERROR",
                    CurrentValue = ex.Message,
                    IniValue = "",
                    Action = "Error",
                    FinalValue = ""
                });
            }

            return comparison;
        }

        /// <summary>
        /// Writes the live configuration into the history as BACKUP rows. The backup's history id
        /// is not passed back, and a failure shows only as false plus a log entry.
        /// </summary>
        public bool CreateBackup(string backupName, string user)
        {
            try
            {
                var currentConfig = _repository.GetAllConfig();
                var currentConfigHash = new Hashtable(StringComparer.OrdinalIgnoreCase);
                foreach (var kvp in currentConfig)
                {
                    currentConfigHash[kvp.Key] = kvp.Value;
                }

                CreateRollbackBackup(currentConfigHash, user, backupName);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error creating backup '{0}': {1}", backupName, ex);
                return false;
            }
        }

        /// <summary>
        /// Replays history rows with change_id up to and including historyId, in change_id order.
        /// Each DELETE row removes its key, and any other change type, BACKUP included, sets the
        /// key to new_value, with NULL read as an empty string. For rows 1 set a=x, 2 set a=y and 3
        /// DELETE a, historyId 2 gives a=y and historyId 3 gives no a.
        /// </summary>
        private Hashtable GetConfigurationAtHistoryPoint(int historyId)
        {
            var config = new Hashtable(StringComparer.OrdinalIgnoreCase);

            try
            {
                using (var cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = @"SELECT [config_key], [new_value], [change_type] 
                                       FROM [smtp_config_history] 
                                       WHERE [change_id] <= ? 
                                       ORDER BY [change_id]";
                    // OLE DB binds ? placeholders by position, so the parameter name is ignored
                    // and only the order of Add calls matters.
                    cmd.Parameters.Add("?", OleDbType.Integer).Value = historyId;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var key = reader["config_key"].ToString();
                            var newValue = reader["new_value"] != DBNull.Value ? reader["new_value"].ToString() : "";
                            var changeType = reader["change_type"].ToString();

                            if (changeType == "DELETE")
                            {
                                config.Remove(key);
                            }
                            else
                            {
                                config[key] = newValue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error getting configuration at history point {0}: {1}", historyId, ex);
                throw;
            }

            return config;
        }

        /// <summary>
        /// Performs the same replay, but rows are chosen by changed_date at or before targetDate
        /// while still being applied in change_id order. Among the chosen rows the highest id wins,
        /// even if its date is earlier.
        /// </summary>
        private Hashtable GetConfigurationAtDateTime(DateTime targetDate)
        {
            var config = new Hashtable(StringComparer.OrdinalIgnoreCase);

            try
            {
                using (var cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = @"SELECT [config_key], [new_value], [change_type] 
                                       FROM [smtp_config_history] 
                                       WHERE [changed_date] <= ? 
                                       ORDER BY [change_id]";
                    cmd.Parameters.Add("?", OleDbType.Date).Value = targetDate;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var key = reader["config_key"].ToString();
                            var newValue = reader["new_value"] != DBNull.Value ? reader["new_value"].ToString() : "";
                            var changeType = reader["change_type"].ToString();

                            if (changeType == "DELETE")
                            {
                                config.Remove(key);
                            }
                            else
                            {
                                config[key] = newValue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error getting configuration at date {0}: {1}", targetDate, ex);
                throw;
            }

            return config;
        }

        /// <summary>
        /// Makes the live store match targetConfig in two passes. The first writes every target key
        /// whose value differs from the live one, with null and missing both read as empty, and
        /// logs an UPDATE row. The second deletes every live key absent from the target and logs a
        /// DELETE row. For live {a=1, b=2} and target {a=1, c=3}, c is written, a stays and b is
        /// deleted, giving KeysRestored 2 and KeysUnchanged 1.
        /// </summary>
        private RollbackResult PerformRollback(Hashtable currentConfig, Hashtable targetConfig, string user, string reason)
        {
            var result = new RollbackResult();
            // This is set before the try, so the target is attached to the result even when a
            // write fails.
            result.RestoredConfig = targetConfig;

            try
            {
                foreach (DictionaryEntry targetEntry in targetConfig)
                {
                    var key = targetEntry.Key.ToString();
                    var targetValue = targetEntry.Value?.ToString() ?? "";

                    var currentValue = currentConfig.ContainsKey(key) ? currentConfig[key]?.ToString() ?? "" : "";

                    if (currentValue != targetValue)
                    {
                        _repository.SetConfig(key, targetValue, "string", user);
                        _historyService.RecordChange(key, currentValue, targetValue, user, "UPDATE");
                        result.KeysRestored++;
                    }
                    else
                    {
                        result.KeysUnchanged++;
                    }
                }

                foreach (DictionaryEntry currentEntry in currentConfig)
                {
                    var key = currentEntry.Key.ToString();
                    if (!targetConfig.ContainsKey(key))
                    {
                        _repository.DeleteConfig(key, user);
                        _historyService.RecordChange(key, currentEntry.Value?.ToString(), null, user, "DELETE");
                        result.KeysRestored++;
                    }
                }

                result.Success = true;
                result.Message = $"Successfully restored {result.KeysRestored} configuration keys";
            }
            catch (Exception ex)
            {
                // A failure stops the passes where it occurs. Keys already written or deleted stay
                // that way, and the counts show how far the passes got.
                result.Success = false;
                result.Message = $"Rollback failed: {ex.Message}";
                result.Errors.Add(ex.Message);
                Log.Error("Error performing rollback: {0}", ex);
            }

            return result;
        }

        /// <summary>
        /// Records every entry of config as a BACKUP history row with a null old value, then takes
        /// the highest change_id in the table as the backup's id, or 0 when the table is empty.
        /// backupName is used only in the log. Errors are rethrown so callers stop before any
        /// configuration key is changed.
        /// </summary>
        private int CreateRollbackBackup(Hashtable config, string user, string backupName)
        {
            int historyId = 0;

            try
            {
                foreach (DictionaryEntry entry in config)
                {
                    _historyService.RecordChange(entry.Key.ToString(), null, entry.Value?.ToString(), user, "BACKUP");
                }

                using (var cmd = _connection.CreateCommand())
                {
                    // MAX is read after the inserts, so with no interleaving writer it is the id
                    // of the last backup row. For an empty config, no rows are written and it is
                    // the id of the latest earlier row.
                    cmd.CommandText = "SELECT MAX([change_id]) FROM [smtp_config_history]";
                    var result = cmd.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                    {
                        historyId = Convert.ToInt32(result);
                    }
                }

                Log.Info("Created backup '{0}' with ID {1}", backupName, historyId);
            }
            catch (Exception ex)
            {
                Log.Error("Error creating backup: {0}", ex);
                throw;
            }

            return historyId;
        }
    }
}
