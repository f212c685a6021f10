using MailEssentials.Configuration.Model;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Where the reporting (data logging) database is: backend type, server/database/credentials
    /// for SQL Server, file path for Firebird. Row 1 of [dledb] in the reporting configuration database.
    /// </summary>
    [DatabaseSource(MailEssentialsDatabase.ReportingConfiguration)]
    [Table("dledb")]
    public class ReportingSettings : ConfigurationElement<ReportingSettings>
    {
        public ReportingSettings(IConfiguration configuration)
            : base(configuration)
        {
        }

        [Column("id")]
        [PrimaryKey(PrimaryKeyType.Manual)]
        public int Id
        {
            get { return 1; }
        }

        [Column("enabled")]
        public bool IsEnabled
        {
            get { return GetValue(x => x.IsEnabled); }
            set { SetValue(x => x.IsEnabled, value); }
        }

        [Column("backend")]
        public ReportingBackendType BackendType
        {
            get { return GetValue(x => x.BackendType); }
            set { SetValue(x => x.BackendType, value); }
        }

        /// <summary>Firebird database file</summary>
        [Column("path")]
        public string Path
        {
            get { return GetValue(x => x.Path); }
            set { SetValue(x => x.Path, value); }
        }

        [Column("server")]
        public string Server
        {
            get { return GetValue(x => x.Server); }
            set { SetValue(x => x.Server, value); }
        }

        [Column("database")]
        public string DatabaseName
        {
            get { return GetValue(x => x.DatabaseName); }
            set { SetValue(x => x.DatabaseName, value); }
        }

        [Column("user")]
        public string Username
        {
            get { return GetValue(x => x.Username); }
            set { SetValue(x => x.Username, value); }
        }

        /// <summary>Password, stored encrypted (callers decrypt it)</summary>
        [Column("pass")]
        public string Password
        {
            get { return GetValue(x => x.Password); }
            set { SetValue(x => x.Password, value); }
        }
    }
}
