/*
 * Imports SMTP settings from an INI file into a key/value table by merging them with the current
 * configuration under one of four strategies, and can preview that merge key by key without
 * applying it. Both entry points take either a settings object, which is copied into a
 * case-insensitive Hashtable, or a Hashtable directly. The import path checks that the file
 * exists, parses it, warns about missing required keys, normalizes the keys and then merges them,
 * counting imported, updated and skipped keys in an ImportResult. The preview path builds one
 * ConfigComparisonItem per key, whose action and final value follow the same rules as the merge.
 * Results are returned to the caller rather than stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MailEssentials.Logger;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Result of an import operation
    /// </summary>
    public class ImportResult
    {
        /// <summary>
        /// True whenever parsing and merging finished, even if Warnings holds missing-key notes.
        /// </summary>
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// KeysImported counts keys new to the merged table, KeysUpdated counts INI keys that met
        /// an existing database key, and KeysSkipped counts INI keys left out under
        /// ImportMissingOnly.
        /// </summary>
        public int KeysImported { get; set; }
        public int KeysSkipped { get; set; }
        public int KeysUpdated { get; set; }
        public List<string> Errors { get; set; }
        public List<string> Warnings { get; set; }
        /// <summary>
        /// The merged configuration, keyed case-insensitively; it stays empty when the import fails
        /// before merging.
        /// </summary>
        public Hashtable ImportedConfig { get; set; }

        /// <summary>
        /// The lists and the table start empty, so every return path, failures included, can add to
        /// them without null checks.
        /// </summary>
        public ImportResult()
        {
            Errors = new List<string>();
            Warnings = new List<string>();
            ImportedConfig = new Hashtable();
        }
    }

    /// <summary>
    /// Service for importing SMTP configuration from INI files
    /// </summary>
    public class SmtpConfigImportService
    {
        /// <summary>
        /// Imports configuration from an INI file
        /// </summary>
        /// <param name="iniFilePath">Path to INI file</param>
        /// <param name="currentSettings">Current database configuration</param>
        /// <param name="strategy">Import strategy</param>
        /// <returns>ImportResult with status and resulting configuration</returns>
        public static ImportResult ImportFromIniFile(string iniFilePath, SmtpServerSettings currentSettings, ImportStrategy strategy)
        {
            // Convert SmtpServerSettings to Hashtable for compatibility
            Dictionary<string, string> settingsDictionary = currentSettings != null ? currentSettings.ToDictionary() : null;
            // Stays null when no settings were given or ToDictionary returned null; the merge then
            // treats the database as empty.
            Hashtable currentConfig = null;
            if (settingsDictionary != null)
            {
                // OrdinalIgnoreCase lets later lookups by an INI key find a database key that
                // differs only in letter case, such as "Port" and "port".
                currentConfig = new Hashtable(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, string> pair in settingsDictionary)
                {
                    // Keys that differ only by case collapse into one entry, and the later value
                    // wins.
                    currentConfig[pair.Key] = pair.Value;
                }
            }
            return ImportFromIniFile(iniFilePath, currentConfig, strategy);
        }

        /// <summary>
        /// Imports configuration from an INI file
        /// </summary>
        /// <param name="iniFilePath">Path to INI file</param>
        /// <param name="currentConfig">Current database configuration</param>
        /// <param name="strategy">Import strategy</param>
        /// <returns>ImportResult with status and resulting configuration</returns>
        public static ImportResult ImportFromIniFile(string iniFilePath, Hashtable currentConfig, ImportStrategy strategy)
        {
            // Created up front so that each early return carries its own Message and Errors.
            ImportResult result = new ImportResult();

            try
            {
                // Validate file exists
                if (!File.Exists(iniFilePath))
                {
                    // A missing file is reported as a failed result rather than as an exception.
                    result.Success = false;
                    result.Message = $"INI file not found: {iniFilePath}";
                    result.Errors.Add(result.Message);
                    return result;
                }

                // Parse INI file
                Hashtable iniConfig;
                try
                {
                    // Parse errors get their own message prefix, which sets them apart from later
                    // failures that land in the outer catch.
                    iniConfig = SmtpIniParser.ParseFile(iniFilePath);
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.Message = $"Failed to parse INI file: {ex.Message}";
                    result.Errors.Add(result.Message);
                    return result;
                }

                // Validate required keys
                List<string> missingKeys = SmtpIniParser.ValidateRequiredKeys(iniConfig);
                // Missing required keys only add a warning, and the import still succeeds with
                // whatever the file holds.
                if (missingKeys.Count > 0)
                {
                    result.Warnings.Add($"Missing required keys in INI file: {string.Join(", ", missingKeys)}");
                    // Continue anyway
                }

                // Normalize for database
                iniConfig = SmtpIniParser.NormalizeForDatabase(iniConfig);

                // Merge based on strategy
                result.ImportedConfig = MergeConfigurations(currentConfig, iniConfig, strategy, result);
                result.Success = true;
                // The message reports KeysImported only, not the updated or skipped counts.
                result.Message = $"Successfully imported {result.KeysImported} keys from INI file";

                return result;
            }
            catch (Exception ex)
            {
                // Any exception from validation, normalization or merging ends here instead of
                // propagating. Errors gets the bare exception text, while Message carries the
                // prefix.
                result.Success = false;
                result.Message = $"Import failed: {ex.Message}";
                result.Errors.Add(ex.Message);
                return result;
            }
        }

        /// <summary>
        /// Imports configuration from default MailEssentials INI file location
        /// </summary>
        public static ImportResult ImportFromDefaultLocation(Hashtable currentConfig, ImportStrategy strategy)
        {
            // The path comes from SmtpIniParser, so a missing default file gives the same
            // not-found result as any other path.
            string iniPath = SmtpIniParser.GetDefaultIniPath();
            return ImportFromIniFile(iniPath, currentConfig, strategy);
        }

        /// <summary>
        /// Merges configurations based on chosen strategy
        /// </summary>
        private static Hashtable MergeConfigurations(
            Hashtable currentConfig,
            Hashtable iniConfig,
            ImportStrategy strategy,
            ImportResult result)
        {
            // Merged keys compare case-insensitively, so a database key and an INI key that differ
            // only in case count as the same key. A strategy value not matched below returns this
            // table empty, with every counter at zero.
            Hashtable merged = new Hashtable(StringComparer.OrdinalIgnoreCase);

            switch (strategy)
            {
                // ReplaceAll ignores currentConfig entirely: database keys absent from the INI are
                // dropped, and every INI entry counts as imported.
                case ImportStrategy.ReplaceAll:
                    // INI values override everything
                    foreach (DictionaryEntry entry in iniConfig)
                    {
                        merged[entry.Key] = entry.Value;
                        result.KeysImported++;
                    }
                    break;

                case ImportStrategy.MergeIniPriority:
                    // INI values override database, database values preserved for keys not in INI
                    if (currentConfig != null)
                    {
                        // Database entries are copied first so that the INI loop can tell new keys
                        // from existing ones and overwrite the existing ones.
                        foreach (DictionaryEntry entry in currentConfig)
                        {
                            merged[entry.Key] = entry.Value;
                        }
                    }

                    // Apply INI values
                    foreach (DictionaryEntry entry in iniConfig)
                    {
                        // isNew has to be read before the assignment, otherwise every key would
                        // look existing. Example: database {B, C} and INI {A, B} give A imported,
                        // B updated and C kept, with counts of 1 and 1.
                        bool isNew = !merged.ContainsKey(entry.Key);
                        merged[entry.Key] = entry.Value;
                        
                        if (isNew)
                        {
                            result.KeysImported++;
                        }
                        else
                        {
                            result.KeysUpdated++;
                        }
                    }
                    break;

                // Worked example with INI {A, B} and database {B, C}. The first loop stores A and
                // B, giving KeysImported 2. The second loop finds B, overwrites it with the
                // database value and moves one count to KeysUpdated, giving imported 1 and updated
                // 1. C is added without being counted. Result: A from the INI, B and C from the
                // database.
                case ImportStrategy.MergeDatabasePriority:
                    // Database values preserved, INI only fills in missing keys
                    foreach (DictionaryEntry entry in iniConfig)
                    {
                        merged[entry.Key] = entry.Value;
                        result.KeysImported++;
                    }

                    // Override with current values
                    if (currentConfig != null)
                    {
                        foreach (DictionaryEntry entry in currentConfig)
                        {
                            if (merged.ContainsKey(entry.Key))
                            {
                                merged[entry.Key] = entry.Value;
                                result.KeysUpdated++;
                                result.KeysImported--; // Actually updated, not imported
                            }
                            else
                            {
                                // Keys that exist only in the database are kept but counted in
                                // neither total.
                                merged[entry.Key] = entry.Value;
                            }
                        }
                    }
                    break;

                case ImportStrategy.ImportMissingOnly:
                    // Only add completely missing keys
                    // Add existing database first
                    if (currentConfig != null)
                    {
                        foreach (DictionaryEntry entry in currentConfig)
                        {
                            merged[entry.Key] = entry.Value;
                        }
                    }

                    // Add only missing keys from INI
                    foreach (DictionaryEntry entry in iniConfig)
                    {
                        // Existing keys are never touched, and each INI key already present only
                        // raises KeysSkipped. Example: database {B, C} and INI {A, B} give
                        // imported 1 and skipped 1.
                        if (!merged.ContainsKey(entry.Key))
                        {
                            merged[entry.Key] = entry.Value;
                            result.KeysImported++;
                        }
                        else
                        {
                            result.KeysSkipped++;
                        }
                    }
                    break;
            }

            return merged;
        }

        /// <summary>
        /// Gets a preview of what would be imported without applying changes
        /// </summary>
        public static List<ConfigComparisonItem> PreviewImport(
            string iniFilePath,
            SmtpServerSettings currentSettings,
            ImportStrategy strategy)
        {
            // Convert SmtpServerSettings to Hashtable for compatibility
            Dictionary<string, string> settingsDictionary = currentSettings != null ? currentSettings.ToDictionary() : null;
            Hashtable currentConfig = null;
            if (settingsDictionary != null)
            {
                // Same conversion as the ImportFromIniFile overload, so both paths see identical
                // case-insensitive input.
                currentConfig = new Hashtable(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, string> pair in settingsDictionary)
                {
                    currentConfig[pair.Key] = pair.Value;
                }
            }
            return PreviewImport(iniFilePath, currentConfig, strategy);
        }

        /// <summary>
        /// Gets a preview of what would be imported without applying changes
        /// </summary>
        public static List<ConfigComparisonItem> PreviewImport(
            string iniFilePath,
            Hashtable currentConfig,
            ImportStrategy strategy)
        {
            List<ConfigComparisonItem> comparison = new List<ConfigComparisonItem>();

            // Unlike the import path there is no file-exists check. Any exception from parsing or
            // from building rows becomes one row keyed "ERROR" with the message in CurrentValue,
            // and rows already added stay in the list.
            try
            {
                Hashtable iniConfig = SmtpIniParser.ParseFile(iniFilePath);
                // Normalized in the same way as the import, so preview keys match what the merge
                // would see.
                iniConfig = SmtpIniParser.NormalizeForDatabase(iniConfig);

                // Union of both key sets; because it is case-insensitive, a key on both sides that
                // differs only in case yields one row.
                HashSet<string> allKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                if (currentConfig != null)
                {
                    foreach (string key in currentConfig.Keys)
                    {
                        allKeys.Add(key);
                    }
                }

                foreach (string key in iniConfig.Keys)
                {
                    allKeys.Add(key);
                }

                // Rows are sorted by key to give a stable display order.
                foreach (string key in System.Linq.Enumerable.OrderBy(allKeys, k => k))
                {
                    // A key missing on one side, or mapped to null, leaves that side's value null,
                    // and both Determine methods treat null as absent.
                    ConfigComparisonItem item = new ConfigComparisonItem
                    {
                        Key = key,
                        CurrentValue = currentConfig != null && currentConfig.ContainsKey(key) 
                            ? currentConfig[key]?.ToString() 
                            : null,
                        IniValue = iniConfig.ContainsKey(key) 
                            ? iniConfig[key]?.ToString() 
                            : null
                    };

                    // Action and FinalValue have to agree with MergeConfigurations; changing a
                    // strategy rule means changing all three.
                    item.Action = DetermineAction(item, strategy);
                    item.FinalValue = DetermineFinalValue(item, strategy);

                    comparison.Add(item);
                }
            }
            catch (Exception ex)
            {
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
        /// Determines what action will be taken for a configuration key
        /// </summary>
        private static string DetermineAction(ConfigComparisonItem item, ImportStrategy strategy)
        {
            // Presence is judged by non-null values, so a key stored with a null value counts as
            // missing.
            bool inCurrent = item.CurrentValue != null;
            bool inIni = item.IniValue != null;

            if (!inIni)
            {
                // Keys found only in the database are dropped under ReplaceAll, matching the
                // merge, and kept under every other strategy.
                return strategy == ImportStrategy.ReplaceAll ? "Delete" : "Keep Current";
            }

            if (!inCurrent)
            {
                // Reached whenever the INI has the key and the database does not, under every
                // strategy.
                return "Add New";
            }

            switch (strategy)
            {
                case ImportStrategy.ReplaceAll:
                case ImportStrategy.MergeIniPriority:
                    // Ordinal, case-sensitive comparison: "True" against "true" is reported as
                    // Replace.
                    if (item.CurrentValue != item.IniValue)
                        return "Replace";
                    return "No Change";

                case ImportStrategy.MergeDatabasePriority:
                    // The database value wins, as in the merge, where it overwrites the INI value.
                    return "Keep Current";

                case ImportStrategy.ImportMissingOnly:
                    return "Skip (Exists)";

                default:
                    // Only a strategy value outside the four handled above reaches this.
                    return "Unknown";
            }
        }

        /// <summary>
        /// Determines final value for a configuration key
        /// </summary>
        private static string DetermineFinalValue(ConfigComparisonItem item, ImportStrategy strategy)
        {
            bool inCurrent = item.CurrentValue != null;
            bool inIni = item.IniValue != null;

            if (!inIni && inCurrent)
            {
                // Null under ReplaceAll marks the key as removed, which matches the "Delete"
                // action.
                return strategy == ImportStrategy.ReplaceAll ? null : item.CurrentValue;
            }

            if (!inCurrent && inIni)
            {
                return item.IniValue;
            }

            // Both exist - apply strategy
            switch (strategy)
            {
                // When both values exist, the INI-priority strategies take the INI value and the
                // other two keep the database value. When both are null the switch is still
                // reached and returns null for every strategy.
                case ImportStrategy.ReplaceAll:
                case ImportStrategy.MergeIniPriority:
                    return item.IniValue;

                case ImportStrategy.MergeDatabasePriority:
                case ImportStrategy.ImportMissingOnly:
                    return item.CurrentValue;

                default:
                    return item.IniValue;
            }
        }
    }

    /// <summary>
    /// Comparison result for a single configuration key
    /// </summary>
    public class ConfigComparisonItem
    {
        public string Key { get; set; }
        public string CurrentValue { get; set; }
        public string IniValue { get; set; }
        /// <summary>
        /// One of the strings set by DetermineAction, or "Error" for the failure row.
        /// </summary>
        public string Action { get; set; }
        /// <summary>
        /// The value the key would hold after the import; null means the key would be absent.
        /// </summary>
        public string FinalValue { get; set; }
    }
}
