/*
 * Maps the surbl_config table as a single settings row whose key is fixed at 1. The cache TTL
 * column is read and written through GetValue and SetValue. Enabled has no column and is backed by
 * the "surbl" feature flag instead.
 */
using System.Data.OleDb;
using MailEssentials.Configuration.Model;

namespace MailEssentials.Configuration.Sections
{
    [DatabaseSource(MailEssentialsDatabase.AntispamConfiguration)]
    [Table("surbl_config")]
    public class SurblSettings : ConfigurationElement<SurblSettings>
    {

        public SurblSettings()
            : base(null)
        {
        }

        [Column("id")]
        [PrimaryKey]
        public int Id
        {
            get { return 1; }
        }

        [Column("surblcachettl")]
        public int CacheTimeToLive
        {
            get { return GetValue(x => x.CacheTimeToLive); }
            set { SetValue(x => x.CacheTimeToLive, value); }
        }

        public bool Enabled
        {
            get { return Configuration.Features.IsEnabled("surbl"); }
            set { Configuration.Features.SetEnabled("surbl", value); }
        }
    }
}
