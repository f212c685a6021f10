/*
 * Maps one row of the surbl table in the antispam configuration database through attributes. The
 * id column is an identity primary key, the entry column becomes Address, and enabled and priority
 * map directly.
 */
using MailEssentials.Configuration.Model;

namespace MailEssentials.Configuration.Sections
{
    [DatabaseSource(MailEssentialsDatabase.AntispamConfiguration)]
    [Table("surbl")]
    public class SurblProvider : ConfigurationElement<SurblProvider>
    {
        [Column("id")]
        [PrimaryKey(KeyType = PrimaryKeyType.Identity)]
        public int Id { get; set; }

        [Column("entry")]
        public string Address { get; set; }

        [Column("enabled")]
        public bool Enabled { get; set; }

        [Column("priority")]
        public int Priority { get; set; }
    }
}
