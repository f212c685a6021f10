/*
 * Groups string and number constants under three nested static classes: change type labels,
 * configuration key names and default values. Being const, they are compiled into each caller, so
 * a changed value needs callers rebuilt. Defaults.Listen equals the text BuildListenString returns
 * when it has no usable entries.
 */
namespace MailEssentials.Configuration.Sections
{
    /// <summary>Keys and change types used for the SMTPD instance.</summary>
    public static class SmtpConfigConstants
    {
        public static class ChangeTypes
        {
            /// <summary>
            /// Change type labels are upper-case words, with underscores joining multi-word labels
            /// such as INITIAL_IMPORT.
            /// </summary>
            public const string Update = "UPDATE";
            public const string Create = "CREATE";
            public const string Delete = "DELETE";
            public const string Import = "IMPORT";
            public const string InitialImport = "INITIAL_IMPORT";
            public const string Snapshot = "SNAPSHOT";
        }

        public static class Keys
        {
            /// <summary>
            /// Key names are lower-case with underscores; LogFile alone has none.
            /// </summary>
            public const string Hostname = "hostname";
            public const string Listen = "listen";
            public const string WelcomeMsg = "welcome_msg";
            public const string LocalCert = "local_cert";
            public const string LocalKey = "local_key";
            public const string LocalForceTls = "local_forcetls";
            public const string AllowedNets = "allowed_nets";
            public const string AllowedSender = "allowed_sender";
            public const string AllowedRecipients = "allowed_recipients";
            public const string AllowedUsers = "allowed_users";
            public const string DataTimeout = "data_timeout";
            public const string CommandTimeout = "command_timeout";
            public const string ConnectTimeout = "connect_timeout";
            public const string ReadTimeout = "read_timeout";
            public const string WriteTimeout = "write_timeout";
            public const string MaxConnections = "max_connections";
            public const string MaxMessageSize = "max_message_size";
            public const string MaxRecipients = "max_recipients";
            public const string LogFile = "logfile";
            public const string LogLevel = "log_level";
            public const string LogFormat = "log_format";
            public const string Remotes = "remotes";
        }

        public static class Defaults
        {
            public const string Hostname = "localhost.localdomain";
            /// <summary>
            /// ParseListenString reads this text, which has no scheme, as plain smtp, while its own
            /// fallback for empty input is a starttls entry on the same address and port.
            /// </summary>
            public const string Listen = "0.0.0.0:587";
            public const int MaxConnections = 100;
            public const int MaxMessageSize = 0;           // 0 = unlimited
            public const int MaxRecipients = 0;            // 0 = unlimited
            /// <summary>
            /// Timeouts are kept as text with a unit suffix, such as 5m and 1m, and are not parsed
            /// here.
            /// </summary>
            public const string DataTimeout = "5m";
            public const string CommandTimeout = "5m";
            public const string ConnectTimeout = "1m";
            public const string ReadTimeout = "1m";
            public const string WriteTimeout = "1m";
            public const string LogLevel = "info";
            public const string LogFormat = "default";
        }
    }
}
