using System;
using System.Data.OleDb;
using System.IO;
using System.Text;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Generates and updates the smtprelay.ini configuration file from the database.
    /// </summary>
    public class SmtpIniFileGenerator
    {
        private readonly OleDbConnection _connection;
        private readonly SmtpServerSettings _settings;

        public SmtpIniFileGenerator(OleDbConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            _connection = connection;
            _settings = new SmtpServerSettings(connection);
            _settings.LoadFromDatabase();
        }

        /// <summary>
        /// Generates the complete smtprelay.ini file content.
        /// </summary>
        public string GenerateIniContent()
        {
            StringBuilder sb = new StringBuilder();

            // Header
            sb.AppendLine("; smtprelay configuration");
            sb.AppendLine("; Generated automatically from MailEssentials database");
            sb.AppendLine("; Last updated: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendLine(";");
            sb.AppendLine("; WARNING: Manual changes to this file may be overwritten");
            sb.AppendLine("; Use the MailEssentials Web UI to modify configuration");
            sb.AppendLine();

            // Logging Configuration
            AppendSection(sb, "Logging", new ConfigParam[] {
                new ConfigParam("logfile", "Path to logfile (blank for stderr)", _settings.LogFile, "logs/smtprelay.log"),
                new ConfigParam("log_format", "Log format: default, plain, json", _settings.LogFormat, "default"),
                new ConfigParam("log_level", "Log level: panic, fatal, error, warn, info, debug, trace", _settings.LogLevel, "info")
            });

            // Server Configuration
            AppendSection(sb, "Network", new ConfigParam[] {
                new ConfigParam("hostname", "Hostname for this SMTP server", _settings.Hostname, "localhost.localdomain"),
                new ConfigParam("welcome_msg", "Welcome message for clients", _settings.WelcomeMessage, ""),
                new ConfigParam("listen", "Listen addresses (space-separated)", _settings.Listen, "127.0.0.1:25 [::1]:25")
            });

            // TLS Configuration
            AppendSection(sb, "TLS/STARTTLS", new ConfigParam[] {
                new ConfigParam("local_cert", "SSL certificate for STARTTLS/TLS", _settings.LocalCert, ""),
                new ConfigParam("local_key", "SSL private key for STARTTLS/TLS", _settings.LocalKey, ""),
                new ConfigParam("local_forcetls", "Force STARTTLS (needs local_cert and local_key)", _settings.LocalForceTls ? "true" : "false", "false")
            });

            // Timeouts
            AppendSection(sb, "Timeouts", new ConfigParam[] {
                new ConfigParam("read_timeout", "Socket timeout for read operations (e.g., 60s, 5m)", _settings.ReadTimeout, "60s"),
                new ConfigParam("write_timeout", "Socket timeout for write operations", _settings.WriteTimeout, "60s"),
                new ConfigParam("data_timeout", "Socket timeout for DATA command", _settings.DataTimeout, "5m")
            });

            // Limits
            AppendSection(sb, "Limits", new ConfigParam[] {
                new ConfigParam("max_connections", "Max concurrent connections (-1 to disable)", _settings.MaxConnections.ToString(), "100"),
                new ConfigParam("max_message_size", "Max message size in bytes", _settings.MaxMessageSize.ToString(), "10240000"),
                new ConfigParam("max_recipients", "Max RCPT TO calls for each envelope", _settings.MaxRecipients.ToString(), "100")
            });

            // Security
            AppendSection(sb, "Security", new ConfigParam[] {
                new ConfigParam("allowed_nets", "Networks allowed to send mails (CIDR notation, space-separated)", _settings.AllowedNets, "0.0.0.0/0\n::/0"),
                new ConfigParam("allowed_sender", "Regular expression for valid FROM addresses", _settings.AllowedSender, ""),
                new ConfigParam("allowed_recipients", "Regular expression for valid TO addresses", _settings.AllowedRecipients, ""),
                new ConfigParam("allowed_users", "Path to file with valid users/passwords", _settings.AllowedUsers, "")
            });

            // Relay
            AppendSection(sb, "Relay", new ConfigParam[] {
                new ConfigParam("remotes", "Outgoing SMTP servers (space-separated URLs)", _settings.Remotes, ""),
                new ConfigParam("mail_path", "Folder where each received message is saved", _settings.MailPath, ""),
                new ConfigParam("command", "Program run for each received message", _settings.Command, ""),
                new ConfigParam("webhook_url", "Web hook that each received message is posted to", _settings.WebhookUrl, ""),
                new ConfigParam("webhook_secret", "Secret sent to the web hook", _settings.WebhookSecret, ""),
                new ConfigParam("webhook_timeout", "Time the web hook has to answer (e.g., 30s)", _settings.WebhookTimeout, "")
            });

            return sb.ToString();
        }

        /// <summary>
        /// Appends a configuration section with commented parameters.
        /// </summary>
        private void AppendSection(StringBuilder sb, string sectionName, ConfigParam[] parameters)
        {
            sb.AppendLine(string.Format("; ========================================"));
            sb.AppendLine(string.Format("; {0}", sectionName));
            sb.AppendLine(string.Format("; ========================================"));
            sb.AppendLine();

            foreach (var param in parameters)
            {
                // Fall back to the default when no value is set
                string value = param.Value ?? param.DefaultValue;

                // Add description comment
                if (!string.IsNullOrEmpty(param.Description))
                {
                    sb.AppendLine(string.Format("; {0}", param.Description));
                }

                // Special handling: a blank allowed_nets is written as an explicit empty value and not commented out.
                if (param.Key == "allowed_nets" && value != null && value.Trim() == string.Empty)
                {
                    sb.AppendLine(string.Format("{0} = \"\"", param.Key));
                }
                else
                {
                    // Check if the value equals the default - if so, comment it out
                    if (string.IsNullOrEmpty(value) || ValuesEquivalent(value, param.DefaultValue))
                    {
                        sb.AppendLine(string.Format(";{0} = {1}", param.Key, EscapeIniValue(value)));
                    }
                    else
                    {
                        sb.AppendLine(string.Format("{0} = {1}", param.Key, EscapeIniValue(value)));
                    }
                }

                sb.AppendLine();
            }
        }

        /// <summary>
        /// Escapes special characters in INI values.
        /// </summary>
        private string EscapeIniValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";

            // INI values can contain = and spaces, but newlines are flattened to keep the value on one line
            value = value.Replace("\r", "").Replace("\n", " ");

            return value;
        }

        /// <summary>
        /// Checks whether two string values are equivalent after normalizing whitespace.
        /// This avoids comparing values that only differ by internal whitespace/newlines.
        /// </summary>
        private static bool ValuesEquivalent(string a, string b)
        {
            a = NormalizeValueForComparison(a);
            b = NormalizeValueForComparison(b);
            return string.Equals(a, b, StringComparison.Ordinal);
        }

        private static string NormalizeValueForComparison(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            string[] parts = s.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Generates (saves) the configuration to the specified file path.
        /// </summary>
        public void GenerateIniFile(string targetPath)
        {
            if (string.IsNullOrEmpty(targetPath))
                throw new ArgumentNullException("targetPath");

            // Generate the content
            string content = GenerateIniContent();
            ValidateIniContent(content);

            // Backup current file if it exists
            string backupPath = null;
            if (File.Exists(targetPath))
            {
                // Backup to the same directory as the target
                backupPath = targetPath + ".backup." + DateTime.Now.ToString("yyyyMMddHHmmss");
                File.Copy(targetPath, backupPath, true);
            }

            // Write new file
            // Use a temporary file then atomically move it into place to avoid partial writes
            string tempPath = targetPath + ".tmp";
            File.WriteAllText(tempPath, content, new UTF8Encoding(false));

            // Basic integrity check
            if (!File.Exists(tempPath))
                throw new IOException("Failed to write temporary INI file");

            // If target exists, try to replace atomically, otherwise move
            if (File.Exists(targetPath))
            {
                try
                {
                    // File.Replace will create a backup of the original at destinationBackupFileName
                    string tmpBackup = (backupPath != null) ? backupPath : (targetPath + ".backup.replace." + DateTime.Now.ToString("yyyyMMddHHmmss"));
                    File.Replace(tempPath, targetPath, tmpBackup, true);
                }
                catch
                {
                    // Fallback: move the temporary file aside to a staged name and report the failure
                    string stagedBackup = targetPath + ".staged." + DateTime.Now.ToString("yyyyMMddHHmmss");
                    File.Move(tempPath, stagedBackup);

                    throw;
                }
            }
            else
            {
                // Simple atomic move when target doesn't exist
                File.Move(tempPath, targetPath);
            }
        }

        /// <summary>
        /// Basic validation of generated INI content.
        /// </summary>
        private void ValidateIniContent(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                throw new InvalidOperationException("Generated INI content is empty");

            // Ensure there is at least one key/value pair
            var lines = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            bool hasKey = Array.Exists(lines, line =>
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]")) return false;
                while (trimmed.StartsWith(";") || trimmed.StartsWith("#")) trimmed = trimmed.Substring(1).TrimStart(new char[]{});
                int eq = trimmed.IndexOf('=');
                if (eq <= 0) return false;
                string key = trimmed.Substring(0, eq).Trim();
                return key.Length > 0;
            });

            if (!hasKey)
                throw new InvalidOperationException("Generated INI content has no configuration parameters");
        }

        /// <summary>
        /// Configuration parameter metadata.
        /// </summary>
        private class ConfigParam
        {
            public string Key { get; set; }
            public string Description { get; set; }
            public string Value { get; set; }
            public string DefaultValue { get; set; }

            public ConfigParam(string key, string description, string value, string defaultValue)
            {
                Key = key;
                Description = description;
                Value = value;
                DefaultValue = defaultValue;
            }
        }
    }
}
