using MailEssentials.Configuration.Model;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Automatic purge of old reporting data: on/off and the number of days kept.
    /// </summary>
    [DatabaseSource(MailEssentialsDatabase.ReportingConfiguration)]
    [Table("dledb")]
    public class ReportingAutoPurgeSettings : ConfigurationElement<ReportingAutoPurgeSettings>
    {
        public ReportingAutoPurgeSettings(IConfiguration configuration)
            : base(configuration)
        {
        }

        [Column("id")]
        [PrimaryKey(PrimaryKeyType.Manual)]
        public int Id
        {
            get { return 1; }
        }

        [Column("EnableRetention")]
        public bool Enabled
        {
            get { return GetValue(x => x.Enabled); }
            set { SetValue(x => x.Enabled, value); }
        }

        /// <summary>Days of reporting data kept</summary>
        [Column("RetentionPeriod")]
        public int Period
        {
            get { return GetValue(x => x.Period); }
            set { SetValue(x => x.Period, value); }
        }
    }
}
