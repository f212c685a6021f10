/*
 * Base class for content filtering sections that keep their rules in one table of the malware
 * configuration database, named at construction. CreateRuleEntry inserts a row holding a new
 * braced GUID and the display name, and returns that id. GetMaximumPriority reads the highest
 * stored priority, so AddRule overrides can place a new rule after all the others.
 */
using System;
using System.Data.OleDb;
using System.Linq;

namespace MailEssentials.Configuration.Sections
{
    public abstract class ContentFilteringSettingsBase<TRule> : ConfigurationElement
        where TRule : ContentFilteringRuleBase
    {
        readonly string _tableName;

        protected ContentFilteringSettingsBase(string tableName, IConfiguration configuration)
            : base(configuration)
        {
            _tableName = tableName;
        }

        protected Guid CreateRuleEntry(string displayName)
        {
            // A new GUID is generated for every call, so two rules with the same display name
            // still get distinct ids.
            var newId = Guid.NewGuid();

            var conn = Configuration.GetMalwareConfDb();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("INSERT INTO [{0}]([id],[displayname]) VALUES (@p0, @p1)", _tableName);
                cmd.Parameters.Add("@p0", OleDbType.VarChar).Value = newId.ToString("B");
                cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = displayName;

                if (cmd.ExecuteNonQuery() == 0)
                {
                    // If the insert adds no row, an exception is thrown. The fallback text appears
                    // in the message when no table name was given.
                    throw ConfigurationException.Create(string.Format("Failed to add rule to [{0}]", _tableName ?? "<notable>"));
                }
            }

            return newId;
        }

        protected virtual int GetMaximumPriority()
        {
            var conn = Configuration.GetMalwareConfDb();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("select max([priority]) from [{0}]", _tableName);
                var result = cmd.ExecuteScalar();
                // MAX over an empty table returns DBNull, which maps to 0 so that the first rule
                // gets priority 1. The column value must box as an int for the cast to succeed.
                return result == null || result == DBNull.Value ? 0 : (int) result;
            }
        }

        public abstract TRule AddRule(string displayName);
    }
}
