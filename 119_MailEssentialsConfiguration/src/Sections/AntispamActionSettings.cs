/*
 * Maps one row of the actions table in the antispam configuration database to typed properties,
 * keyed by the stringid column. The Column attribute on each property pairs it with its column.
 * Each getter and setter goes through the base class GetValue and SetValue, which receive the
 * property as a lambda expression rather than a column string, so the property name and the
 * attribute stay tied together. Instances are normally obtained through
 * AntispamActionSettingsCollection, which supplies the id.
 */
using MailEssentials.Configuration.Model;

namespace MailEssentials.Configuration.Sections
{
    [Table("actions")]
    [DatabaseSource(MailEssentialsDatabase.AntispamConfiguration)]
    public class AntispamActionSettings : ConfigurationElement<AntispamActionSettings>
    {
        public AntispamActionSettings(IConfiguration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// The setter is internal, so code outside the assembly cannot change which row this object
        /// refers to. The collection indexer sets it once, when the object is created.
        /// </summary>
        [PrimaryKey]
        [Column("stringid")]
        public string Id { get; internal set; }

        /// <summary>
        /// The whole AntispamAction value is read from and written to the single actionsflag
        /// column.
        /// </summary>
        [Column("actionsflag")]
        public AntispamAction Actions
        {
            get { return GetValue(x => x.Actions); }
            set { SetValue(x => x.Actions, value); }
        }

        [Column("movetoexchangefolder")]
        public string MoveToExchangeFolder
        {
            get { return GetValue(x => x.MoveToExchangeFolder); }
            set { SetValue(x => x.MoveToExchangeFolder, value); }
        }

        [Column("tagtext")]
        public string Tag
        {
            get { return GetValue(x => x.Tag); }
            set { SetValue(x => x.Tag, value); }
        }

        /// <summary>
        /// The tag position is kept as an AntispamActionTagPosition value in the tagpos column,
        /// next to the tag text it applies to.
        /// </summary>
        [Column("tagpos")]
        public AntispamActionTagPosition TagPosition
        {
            get { return GetValue(x => x.TagPosition); }
            set { SetValue(x => x.TagPosition, value); }
        }

        [Column("movetofolder")]
        public string MoveToFolder
        {
            get { return GetValue(x => x.MoveToFolder); }
            set { SetValue(x => x.MoveToFolder, value); }
        }

        [Column("logfile")]
        public string LogFilePath
        {
            get { return GetValue(x => x.LogFilePath); }
            set { SetValue(x => x.LogFilePath, value); }
        }

        [Column("forwardtoemail")]
        public string ForwardToEmailAddress
        {
            get { return GetValue(x => x.ForwardToEmailAddress); }
            set { SetValue(x => x.ForwardToEmailAddress, value); }
        }

        [Column("tagxheader")]
        public bool AddTagAsXHeader
        {
            get { return GetValue(x => x.AddTagAsXHeader); }
            set { SetValue(x => x.AddTagAsXHeader, value); }
        }

        [Column("block")]
        public bool Block
        {
            get { return GetValue(x => x.Block); }
            set { SetValue(x => x.Block, value); }
        }
    }
}
