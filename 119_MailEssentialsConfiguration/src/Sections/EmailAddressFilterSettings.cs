/*
 * Stores mail address and domain entries in a whitelist or blacklist table, each entry paired with
 * a filter level. Lookups compare the stored entry text exactly, optionally together with the
 * level. Removing an entry deletes it from the list table and, only if a row was deleted, records
 * the address and level in a separate deleted-entry table. The two subclasses fix the pair of
 * table names.
 */
using System;
using System.Data.OleDb;
using System.Linq;
using System.Net.Mail;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Represents a mail address or domain filter list (whitelist or blacklist).
    /// </summary>
    public class EmailAddressFilterSettings : ConfigurationElement
    {
        /// <summary>
        /// Table holding the list entries. Its name is placed directly into the SQL text.
        /// </summary>
        private readonly string _tableName;
        /// <summary>
        /// Table that records removals. It is written only after a delete succeeds.
        /// </summary>
        private readonly string _deletedEntryTable;

        public EmailAddressFilterSettings(IConfiguration configuration, string tableName, string deletedEntryTable)
            : base(configuration)
        {
            _tableName = tableName;
            _deletedEntryTable = deletedEntryTable;
        }

        /// <summary>
        /// Stores the MailAddress's Address part only, so any display name is dropped. A failed
        /// insert is logged rather than thrown.
        /// </summary>
        public void Add(MailAddress mailAddress, EmailAddressFilterLevel level, string description = null)
        {
            using (OleDbCommand cmd = Configuration.GetAntispamConfDb().CreateCommand())
            {
                cmd.CommandText = String.Format(
                    "INSERT INTO [{0}]([entry],[type],[Description]) VALUES (?,?,?)", _tableName);

                cmd.Parameters.Add("?", OleDbType.VarChar).Value = mailAddress.Address;
                cmd.Parameters.Add("?", OleDbType.Integer).Value = (int) level;
                // A null description is stored as an empty string.
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = String.IsNullOrEmpty(description) ? string.Empty : description;

                if (cmd.ExecuteNonQuery() == 0)
                {
                    Log.Error("Failed to add new mail address to whitelist");
                }
            }
        }

        /// <summary>
        /// Stores the text exactly as given, with no check that it is a valid address. Callers can
        /// therefore add domains or other entries.
        /// </summary>
        public void Add(string mailAddress, EmailAddressFilterLevel level, string description = null)
        {
            using (OleDbCommand cmd = Configuration.GetAntispamConfDb().CreateCommand())
            {
                cmd.CommandText = String.Format(
                    "INSERT INTO [{0}]([entry],[type],[Description]) VALUES (?,?,?)", _tableName);

                cmd.Parameters.Add("?", OleDbType.VarChar).Value = mailAddress;
                cmd.Parameters.Add("?", OleDbType.Integer).Value = (int) level;
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = String.IsNullOrEmpty(description) ? string.Empty : description;
                
                if (cmd.ExecuteNonQuery() == 0)
                {
                    Log.Error("Failed to add new mail address to whitelist");
                }
            }
        }

        /// <summary>
        /// This checks directly in the whitelist database table and does not take subdomains etc. into account when checking.
        /// </summary>
        public bool IsWhitelisted(MailAddress mailAddress)
        {
            return IsWhitelisted(mailAddress.Address);
        }

        /// <summary>
        /// This checks directly in the whitelist database table and does not take subdomains etc. into account when checking.
        /// </summary>
        public bool IsWhitelisted(MailAddress mailAddress, EmailAddressFilterLevel atLevel)
        {
            return IsWhitelisted(mailAddress.Address, atLevel);
        }

        /// <summary>
        /// This checks directly in the whitelist database table and does not take subdomains etc. into account when checking.
        /// </summary>
        public bool IsWhitelisted(string mailAddress, EmailAddressFilterLevel atLevel)
        {
            using (OleDbCommand cmd = Configuration.GetAntispamConfDb().CreateCommand())
            {
                // Counts rows that match both the entry and the level. An entry stored at a
                // different level does not count.
                cmd.CommandText = String.Format("SELECT COUNT(id) FROM [{0}] WHERE [entry]=? AND [type]=?", _tableName);
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = mailAddress;
                cmd.Parameters.Add("?", OleDbType.Integer).Value = atLevel;
                return (int)cmd.ExecuteScalar() > 0;
            }
        }
        
        /// <summary>
        /// This checks directly in the whitelist database table and does not take subdomains etc. into account when checking.
        /// </summary>
        public bool IsWhitelisted(string mailAddress)
        {
            using (OleDbCommand cmd = Configuration.GetAntispamConfDb().CreateCommand())
            {
                // Ignores the level, so an entry stored at any level counts as listed.
                cmd.CommandText = String.Format("SELECT COUNT(id) FROM [{0}] WHERE [entry]=?", _tableName);
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = mailAddress;
                return (int) cmd.ExecuteScalar() > 0;
            }
        }
        
        
        public void Remove(MailAddress mailAddress, EmailAddressFilterLevel atLevel)
        {
            Remove(mailAddress.Address, atLevel);
        }

        /// <summary>
        /// Deletes the rows that match both the entry and the level, then records the removal.
        /// </summary>
        public void Remove(string mailAddress, EmailAddressFilterLevel atLevel)
        {
            using (OleDbCommand cmd = Configuration.GetAntispamConfDb().CreateCommand())
            {
                cmd.CommandText = String.Format("DELETE FROM [{0}] WHERE [entry]=? AND [type]=?", _tableName);
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = mailAddress;
                cmd.Parameters.Add("?", OleDbType.Integer).Value = atLevel;
                // If nothing was deleted, the method returns early and no deleted-entry row is
                // written.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    Log.Error("Failed to remove mail address from whitelist");
                    return;
                }

                // Reuses the command for the second insert. The old positional parameters must be
                // cleared first, or they would be sent along with the new ones.
                cmd.Parameters.Clear();
                cmd.CommandText = String.Format("INSERT INTO [{0}]([entry],[type]) VALUES (?,?)", _deletedEntryTable);
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = mailAddress;
                cmd.Parameters.Add("?", OleDbType.Integer).Value = (int)atLevel;
                if (cmd.ExecuteNonQuery() == 0)
                {
                    Log.Error("Failed to add address to delete log table");
                }
            }
        }
    }

    /// <summary>
    /// Represents the blacklist
    /// </summary>
    public class EmailAddressBlacklistSettings : EmailAddressFilterSettings
    {
        /// <summary>
        /// Uses the blacklist table and its deleted-entry table.
        /// </summary>
        public EmailAddressBlacklistSettings(IConfiguration configuration)
            : base(configuration, "antispam2_blacklist", "antispam2_blacklist_delete")
        {
        }
    }

    /// <summary>
    /// Represents the whitelist
    /// </summary>
    public class EmailAddressWhitelistSettings : EmailAddressFilterSettings
    {
        /// <summary>
        /// Uses the whitelist table and its deleted-entry table.
        /// </summary>
        public EmailAddressWhitelistSettings(IConfiguration configuration)
            : base(configuration, "antispam2_whitelist", "antispam2_whitelist_delete")
        {
        }
    }
}
