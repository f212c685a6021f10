using System;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// Reporting Configuration object
    /// </summary>
    [Serializable]
    public class ReportingConfigurationObj
    {
        /// <summary>
        /// True if Reporting feature is active, false otherwise
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Reporting database used
        /// </summary>
        public ReportingDatabaseType ReportingDatabaseType { get; set; }

        /// <summary>
        /// Path to the Firebird database.
        /// </summary>
        public string FirebirdPath { get; set; }

        /// <summary>
        /// SQL Server hostname
        /// </summary>
        public string SQLServer { get; set; }

        /// <summary>
        /// Username used to access the SQL Server
        /// </summary>
        public string SQLUser { get; set; }

        /// <summary>
        /// Password used to access the SQL Server
        /// </summary>
        public string SQLPassword { get; set; }

        /// <summary>
        /// Name of the database
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// True if Auto purging is active, false otherwise
        /// </summary>
        public bool IsAutoPurgingEnabled { get; set; }

        /// <summary>
        /// Number of days to keep before data is purged
        /// </summary>
        public int RetentionPeriod { get; set; }
    }
}
