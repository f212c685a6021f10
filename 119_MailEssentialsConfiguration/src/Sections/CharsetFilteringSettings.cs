/*
 * Exposes the charset filter settings. Two columns of antispam2 hold the on switch and the
 * checking mode. The chosen language groups are rows of antispam2_charsets, presented through
 * ICollection<LanguageGroupId>. Every collection member runs its own query, so nothing is held in
 * memory between calls. Add calls Contains first so that each group id is stored once. Enumeration
 * reads all the rows into a list before handing back its enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using MailEssentials.Configuration.Model;
using MailEssentials.Utilities.Globalization;

namespace MailEssentials.Configuration.Sections
{
    [Table("antispam2")]
    [DatabaseSource(MailEssentialsDatabase.AntispamConfiguration)]
    public class CharsetFilteringSettings : ConfigurationElement<CharsetFilteringSettings>, ICollection<LanguageGroupId>
    {
        public CharsetFilteringSettings(IConfiguration configuration)
            : base(configuration)
        {
        }

        [Column("enable_charsets")]
        public bool Enabled
        {
            get { return GetValue(x => x.Enabled); }
            set { SetValue(x => x.Enabled, value); }
        }

        [Column("charsets_mode")]
        public CharsetCheckingMode Mode
        {
            get { return GetValue(x => x.Mode); }
            set { SetValue(x => x.Mode, value); }
        }

        public void Add(LanguageGroupId languageGroup)
        {
            // Adding a group that is already stored returns without writing anything.
            if (Contains(languageGroup))
            {
                return;
            }

            var conn = Configuration.GetAntispamConfDb();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO [antispam2_charsets]([grpid]) VALUES (?)";
                // The enum is stored as its integer value. Contains, Remove and GetEnumerator use
                // the same conversion.
                cmd.Parameters.Add("?", OleDbType.Integer).Value = (int)languageGroup;
                cmd.ExecuteNonQuery();
            }
        }

        public void Clear()
        {
            var conn = Configuration.GetAntispamConfDb();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM [antispam2_charsets]";
                cmd.ExecuteNonQuery();
            }
        }

        public bool Contains(LanguageGroupId item)
        {
            var conn = Configuration.GetAntispamConfDb();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT count([grpid]) FROM [antispam2_charsets] WHERE [grpid]=?";
                cmd.Parameters.Add("?", OleDbType.Integer).Value = (int)item;
                // COUNT returns the number of matching rows, unboxed here to int. Any value other
                // than zero means the group is present.
                var result = (int)cmd.ExecuteScalar();
                return result != 0;
            }
        }

        /// <summary>
        /// CopyTo enumerates the table, which runs one query, and writes the groups starting at
        /// arrayIndex. If the array has fewer than Count free slots from that index, an
        /// IndexOutOfRangeException is thrown partway through.
        /// </summary>
        public void CopyTo(LanguageGroupId[] array, int arrayIndex)
        {
            foreach (var languageGroup in this)
            {
                array[arrayIndex++] = languageGroup;
            }
        }

        public bool Remove(LanguageGroupId item)
        {
            var conn = Configuration.GetAntispamConfDb();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM [antispam2_charsets] WHERE [grpid]=?";
                cmd.Parameters.Add("?", OleDbType.Integer).Value = (int)item;

                // Returns true only when exactly one row was deleted, which is what Add's
                // duplicate check produces for a stored group. Removing a group that is absent
                // returns false.
                return cmd.ExecuteNonQuery() == 1;
            }
        }

        public int Count
        {
            get
            {
                var conn = Configuration.GetAntispamConfDb();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT count([grpid]) FROM [antispam2_charsets]";
                    // Each read of Count runs a fresh COUNT query against the table.
                    return (int) cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Nothing in this class assigns IsReadOnly, so it keeps its default value of false.
        /// </summary>
        public bool IsReadOnly
        {
            get;
            private set;
        }

        public IEnumerator<LanguageGroupId> GetEnumerator()
        {
            // Rows are copied into a list first, so the reader and command are closed before the
            // caller starts iterating. Adds or removes made during the iteration do not affect it.
            var settings = new List<LanguageGroupId>();

            var conn = Configuration.GetAntispamConfDb();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT [grpid] FROM [antispam2_charsets]";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // grpid is unboxed as an int and then cast to LanguageGroupId, even when
                        // no enum member has that value.
                        var val = (int) reader["grpid"];
                        var setting = (LanguageGroupId) val;
                        settings.Add(setting);
                    }
                }
            }

            return settings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
