using MailEssentials.Configuration.Model;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Sender Policy Framework check of the antispam filters: which SPF results are blocked.
    /// </summary>
    [DatabaseSource(MailEssentialsDatabase.AntispamConfiguration)]
    [Table("antispam2")]
    public class LegacySpfSettings : ConfigurationElement<LegacySpfSettings>
    {
        public LegacySpfSettings(IConfiguration configuration)
            : base(configuration)
        {
        }

        [Column("id")]
        [PrimaryKey(PrimaryKeyType.Manual)]
        public int Id
        {
            get { return 1; }
        }

        [Column("checkspf")]
        public LegacySpfRejectionLevel Enabled
        {
            get { return GetValue(x => x.Enabled); }
            set { SetValue(x => x.Enabled, value); }
        }
    }
}
