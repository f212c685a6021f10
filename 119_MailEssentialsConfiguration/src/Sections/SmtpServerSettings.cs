/*
 * Exposes the SMTP relay settings held in the database as typed properties, and parses, validates
 * and normalizes relay INI text into case-insensitive key tables. SmtpServerSettings reads each
 * key through the repository once and then serves it from a per-instance cache. Setters write
 * straight to the database and then update the cache, while FromDictionary changes only the cache
 * until SaveToDatabase writes it out. SmtpIniParser is stateless: it turns file or string text
 * into key/value pairs, strips comments and surrounding quotes, and NormalizeForDatabase rewrites
 * listen and local_forcetls into the forms the settings class reads and writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;

namespace MailEssentials.Configuration.Sections
{
    public class SmtpServerSettings : ConfigurationElement
    {
        private readonly SmtpConfigRepository _repository;
        /// <summary>
        /// A key read once stays in this cache, a default included, until ClearCache or
        /// LoadFromDatabase, so later database changes are not seen through this instance.
        /// </summary>
        private Dictionary<string, string> _cachedConfig;

        public SmtpServerSettings(IConfiguration configuration) : base(configuration)
        {
            // The repository is opened on the connection returned by GetAntispamConfDb.
            var connection = configuration.GetAntispamConfDb();
            _repository = new SmtpConfigRepository(connection);
            _cachedConfig = new Dictionary<string, string>();
        }

        /// <summary>
        /// Takes a connection directly and passes null to the base, so no IConfiguration is needed.
        /// </summary>
        public SmtpServerSettings(OleDbConnection connection) : base(null)
        {
            _repository = new SmtpConfigRepository(connection);
            _cachedConfig = new Dictionary<string, string>();
        }

        public string Hostname
        {
            get => GetValue("hostname", "localhost.localdomain");
            set => SetValue("hostname", value);
        }

        public string WelcomeMessage
        {
            get => GetValue("welcome_msg", string.Empty);
            set => SetValue("welcome_msg", value);
        }

        public string Listen
        {
            get => GetValue("listen", "0.0.0.0:587");
            set => SetValue("listen", value);
        }

        public string[] ListenAddresses
        {
            get
            {
                var listenValue = Listen;
                if (string.IsNullOrWhiteSpace(listenValue))
                    return new string[0];
                return listenValue.Split(new[] { ' ', '\n', '\r', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim())
                    .Where(s => !string.IsNullOrEmpty(s))
                    .ToArray();
            }
            set => Listen = value != null ? string.Join(" ", value) : string.Empty;
        }

        public string LocalCert
        {
            get => GetValue("local_cert", string.Empty);
            set => SetValue("local_cert", value);
        }

        public string LocalKey
        {
            get => GetValue("local_key", string.Empty);
            set => SetValue("local_key", value);
        }

        public bool LocalForceTls
        {
            // The value is stored as lowercase true or false. Reading also accepts 1 and yes or 0
            // and no, and anything else falls back to false.
            get => GetValueBool("local_forcetls", false);
            set => SetValue("local_forcetls", value.ToString().ToLower());
        }

        public string AllowedNets
        {
            // By default every IPv4 and IPv6 network is allowed, with the two ranges separated by
            // a newline.
            get => GetValue("allowed_nets", "0.0.0.0/0\n::/0");
            set => SetValue("allowed_nets", value);
        }

        public string AllowedSender
        {
            get => GetValue("allowed_sender", string.Empty);
            set => SetValue("allowed_sender", value);
        }

        public string AllowedRecipients
        {
            get => GetValue("allowed_recipients", string.Empty);
            set => SetValue("allowed_recipients", value);
        }

        public string AllowedUsers
        {
            get => GetValue("allowed_users", string.Empty);
            set => SetValue("allowed_users", value);
        }

        public int MaxConnections
        {
            get => GetValueInt("max_connections", 100);
            set => SetValue("max_connections", value.ToString());
        }

        public int MaxMessageSize
        {
            // Any stored value that is not a plain integer, such as 10M, reads back as the default
            // 10240000.
            get => GetValueInt("max_message_size", 10240000);
            set => SetValue("max_message_size", value.ToString());
        }

        public int MaxRecipients
        {
            get => GetValueInt("max_recipients", 100);
            set => SetValue("max_recipients", value.ToString());
        }

        public string ReadTimeout
        {
            get => GetValue("read_timeout", "60s");
            set => SetValue("read_timeout", value);
        }

        public string WriteTimeout
        {
            get => GetValue("write_timeout", "60s");
            set => SetValue("write_timeout", value);
        }

        public string DataTimeout
        {
            get => GetValue("data_timeout", "5m");
            set => SetValue("data_timeout", value);
        }

        public string LogLevel
        {
            get => GetValue("log_level", "info");
            set => SetValue("log_level", value);
        }

        public string LogFile
        {
            get => GetValue("logfile", string.Empty);
            set => SetValue("logfile", value);
        }

        public string LogFormat
        {
            get => GetValue("log_format", "text");
            set => SetValue("log_format", value);
        }

        public string Remotes
        {
            get => GetValue("remotes", string.Empty);
            set => SetValue("remotes", value);
        }

        public string MailPath
        {
            get => GetValue("mail_path", string.Empty);
            set => SetValue("mail_path", value);
        }

        public string Command
        {
            get => GetValue("command", string.Empty);
            set => SetValue("command", value);
        }

        public string WebhookUrl
        {
            get => GetValue("webhook_url", string.Empty);
            set => SetValue("webhook_url", value);
        }

        public string WebhookSecret
        {
            get => GetValue("webhook_secret", string.Empty);
            set => SetValue("webhook_secret", value);
        }

        public string WebhookTimeout
        {
            get => GetValue("webhook_timeout", string.Empty);
            set => SetValue("webhook_timeout", value);
        }

        /// <summary>
        /// On a cache miss the repository is queried, and its result, or the default when it
        /// returns null, is cached. An exception returns the default without caching it, so the
        /// next read tries the database again.
        /// </summary>
        private string GetValue(string key, string defaultValue)
        {
            try
            {
                if (_cachedConfig.ContainsKey(key))
                    return _cachedConfig[key];

                var value = _repository.GetConfig(key);
                if (value == null)
                    value = defaultValue;

                _cachedConfig[key] = value;
                return value;
            }
            catch (Exception ex)
            {
                Log.Warn("Could not get SMTP config value for key '{0}': {1}", key, ex.Message);
                return defaultValue;
            }
        }

        private int GetValueInt(string key, int defaultValue)
        {
            // The default goes through GetValue as text, so a missing key caches the default's
            // string form, for example 100.
            var value = GetValue(key, defaultValue.ToString());
            if (int.TryParse(value, out int result))
                return result;
            return defaultValue;
        }

        private bool GetValueBool(string key, bool defaultValue)
        {
            // The default is passed as lowercase text, so a missing key caches the same true or
            // false form that LocalForceTls writes.
            var value = GetValue(key, defaultValue.ToString().ToLower());
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;

            value = value.Trim().ToLower();
            if (value == "true" || value == "1" || value == "yes")
                return true;
            if (value == "false" || value == "0" || value == "no")
                return false;

            return defaultValue;
        }

        /// <summary>
        /// Writes to the database first, under user SYSTEM, and updates the cache only if that
        /// succeeds. Errors are logged and rethrown, so a failed property set leaves the cache
        /// unchanged.
        /// </summary>
        private void SetValue(string key, string value)
        {
            try
            {
                _repository.SetConfig(key, value, "string", "SYSTEM");
                _cachedConfig[key] = value;
            }
            catch (Exception ex)
            {
                Log.Error("Could not set SMTP config value for key '{0}': {1}", key, ex.Message);
                throw;
            }
        }

        public void ClearCache()
        {
            _cachedConfig.Clear();
        }

        public void LoadFromDatabase()
        {
            // Replaces the cache with the repository's full key set. Keys not in the database fall
            // through to the repository again on their next read and then get their default.
            _cachedConfig = _repository.GetAllConfig();
        }

        /// <summary>
        /// Writes every cached entry under userName, including defaults cached by earlier reads.
        /// Keys are only set, never removed from the database.
        /// </summary>
        public void SaveToDatabase(string userName)
        {
            foreach (var kvp in _cachedConfig)
            {
                _repository.SetConfig(kvp.Key, kvp.Value, "string", userName);
            }
        }

        public Dictionary<string, string> ToDictionary()
        {
            return new Dictionary<string, string>(_cachedConfig);
        }

        /// <summary>
        /// Merges into the cache only, so the database is untouched until SaveToDatabase runs. Null
        /// input is ignored.
        /// </summary>
        public void FromDictionary(Dictionary<string, string> config)
        {
            if (config == null) return;

            foreach (var kvp in config)
            {
                _cachedConfig[kvp.Key] = kvp.Value;
            }
        }
    }

    public class SmtpIniParser
    {
        /// <summary>
        /// A line whose first non-blank character is ; or # is a whole-line comment.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex CommentRegex =
            new System.Text.RegularExpressions.Regex(@"^\s*[;#]", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// The lazy key group stops at the first =, so a = b=c yields key a and value b=c. Lines
        /// without = do not match and are skipped, and so are section headers such as [main].
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex KeyValueRegex =
            new System.Text.RegularExpressions.Regex(@"^\s*([^=]+?)\s*=\s*(.*)$", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// An empty path raises ArgumentNullException and a missing file raises
        /// FileNotFoundException before any reading. Any error while reading or parsing is wrapped
        /// in InvalidOperationException.
        /// </summary>
        public static Hashtable ParseFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));

            if (!System.IO.File.Exists(filePath))
                throw new System.IO.FileNotFoundException($"INI file not found: {filePath}", filePath);

            var config = new Hashtable(StringComparer.OrdinalIgnoreCase);

            try
            {
                var lines = System.IO.File.ReadAllLines(filePath);
                ParseLines(lines, config);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to parse INI file: {filePath}", ex);
            }

            return config;
        }

        public static Hashtable ParseString(string iniContent)
        {
            if (string.IsNullOrEmpty(iniContent))
                return new Hashtable(StringComparer.OrdinalIgnoreCase);

            var config = new Hashtable(StringComparer.OrdinalIgnoreCase);
            // Empty entries are removed, so CRLF pairs and blank lines produce no extra lines.
            var lines = iniContent.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            ParseLines(lines, config);

            return config;
        }

        private static void ParseLines(string[] lines, Hashtable config)
        {
            // Keys compare case-insensitively, and a later duplicate overwrites an earlier one.
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];

                if (string.IsNullOrWhiteSpace(line) || CommentRegex.IsMatch(line))
                    continue;

                var match = KeyValueRegex.Match(line);
                if (match.Success)
                {
                    var key = match.Groups[1].Value.Trim();
                    var value = match.Groups[2].Value.Trim();

                    // Remove inline comments (both ';' and '#') but preserve URLs
                    value = RemoveInlineComment(value);

                    // Handle empty quoted values
                    if (string.IsNullOrEmpty(value) || value == "\"\"")
                    {
                        config[key] = "";
                    }
                    else if (value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\""))
                    {
                        // Only one surrounding pair of double quotes is stripped, and inner quotes
                        // stay.
                        config[key] = value.Substring(1, value.Length - 2);
                    }
                    else
                    {
                        config[key] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Removes inline comments from a value, but preserves comment-like characters in URLs
        /// Handles both ';' and '#' comment markers
        /// </summary>
        private static string RemoveInlineComment(string value)
        {
            // In a URL or path, only a marker preceded by whitespace starts a comment
            bool isPath = value.Contains("://") || value.Contains("\\") || value.Contains("/");

            // Find the first comment marker that's not inside quotes
            int commentIndex = -1;
            // A marker between double quotes is kept, so a quoted a;b stays whole.
            bool inQuotes = false;

            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (!inQuotes && (value[i] == ';' || value[i] == '#') && (!isPath || (i > 0 && char.IsWhiteSpace(value[i - 1]))))
                {
                    commentIndex = i;
                    break;
                }
            }

            // If we found an unquoted comment marker, remove it and everything after
            if (commentIndex >= 0)
            {
                value = value.Substring(0, commentIndex).Trim();
            }

            return value;
        }

        /// <summary>
        /// Reports hostname and listen when either is absent, blank or not stored as a string; an
        /// empty list means both are present. Lookups use the table's own comparer, which is
        /// case-insensitive for parsed tables.
        /// </summary>
        public static List<string> ValidateRequiredKeys(Hashtable config)
        {
            var missingKeys = new List<string>();
            var requiredKeys = new[] { "hostname", "listen" };

            foreach (var key in requiredKeys)
            {
                if (!config.ContainsKey(key) || string.IsNullOrWhiteSpace(config[key] as string))
                {
                    missingKeys.Add(key);
                }
            }

            return missingKeys;
        }

        /// <summary>
        /// Returns the first candidate that exists: beside the application, then under the Program
        /// Files folders given by the special-folder API, then two fixed C: paths. When none exists
        /// it still returns the x86 Program Files path, so callers must check for the file, as
        /// DefaultIniFileExists does.
        /// </summary>
        public static string GetDefaultIniPath()
        {
            var possibleBasePaths = new[]
            {
                System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smtprelay", "smtprelay.ini"),
                System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "LANDETRO", "MailEssentials", "smtprelay", "smtprelay.ini"),
                System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "LANDETRO", "MailEssentials", "smtprelay", "smtprelay.ini"),
                "C:\\Program Files\\LANDETRO\\MailEssentials\\smtprelay\\smtprelay.ini",
                "C:\\Program Files (x86)\\LANDETRO\\MailEssentials\\smtprelay\\smtprelay.ini"
            };

            foreach (var path in possibleBasePaths)
            {
                if (System.IO.File.Exists(path))
                    return path;
            }

            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "LANDETRO", "MailEssentials", "smtprelay", "smtprelay.ini");
        }

        public static bool DefaultIniFileExists()
        {
            var defaultPath = GetDefaultIniPath();
            return System.IO.File.Exists(defaultPath);
        }

        /// <summary>
        /// Normalizes parsed INI values to match database storage format
        /// </summary>
        public static Hashtable NormalizeForDatabase(Hashtable iniConfig)
        {
            var normalized = new Hashtable(StringComparer.OrdinalIgnoreCase);

            foreach (DictionaryEntry entry in iniConfig)
            {
                var key = entry.Key.ToString();
                var value = entry.Value?.ToString() ?? "";

                // Special handling for 'listen' key - normalize whitespace
                if (key.Equals("listen", StringComparison.OrdinalIgnoreCase))
                {
                    value = NormalizeListenAddresses(value);
                }

                // Special handling for 'local_forcetls' - normalize to lowercase
                if (key.Equals("local_forcetls", StringComparison.OrdinalIgnoreCase))
                {
                    var flag = value.Trim().ToLower();
                    value = (flag == "true" || flag == "1" || flag == "yes") ? "true" : "false";
                }

                // Lowercasing matches the lowercase key names the settings properties read and
                // write.
                normalized[key.ToLower()] = value;
            }

            return normalized;
        }

        /// <summary>
        /// Normalizes listen addresses by removing protocol prefixes and extra newlines
        /// </summary>
        private static string NormalizeListenAddresses(string listenValue)
        {
            if (string.IsNullOrWhiteSpace(listenValue))
                return "";

            // Split by any whitespace including newlines
            var addresses = listenValue.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            var normalized = new List<string>();
            foreach (var address in addresses)
            {
                var trimmed = (address ?? "").Trim();
                if (!string.IsNullOrWhiteSpace(trimmed))
                {
                    // Remove protocol prefixes for canonical form
                    if (trimmed.StartsWith("smtps://", StringComparison.OrdinalIgnoreCase))
                    {
                        trimmed = "tls://" + trimmed.Substring(8);
                    }
                    if (trimmed.StartsWith("smtp://", StringComparison.OrdinalIgnoreCase))
                    {
                        trimmed = trimmed.Substring(7);
                    }

                    if (!string.IsNullOrWhiteSpace(trimmed))
                    {
                        normalized.Add(trimmed);
                    }
                }
            }

            return string.Join("\n", normalized);
        }
    }
}
