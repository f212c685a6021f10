/*
 * Manages the user list of a content filtering rule. A flag on the parent rule says whether the
 * list includes or excludes its users, and AddRaw writes one user row into tb_ruleusers in the
 * malware configuration database, keyed by the rule's type and id.
 */
using MailEssentials.Logger;
using System.Data.OleDb;
using MailEssentials.Configuration.Sections;

namespace MailEssentials.Configuration
{
    public class RuleUsers
    {
        private static readonly ILogger Log = LogManager.GetLogger("RuleUsers");
        private readonly ContentFilteringRuleBase _parentRule;

        public RuleUsers(ContentFilteringRuleBase parentRule)
        {
            this._parentRule = parentRule;
        }

        public bool IsExceptionList
        {
            get
            {
                return _parentRule.GetValue<bool>("excludeusers");
            }

            set
            {
                _parentRule.SetValue<bool>("excludeusers", value);
            }
        }

        public void AddRaw(string userid)
        {
            Log.Info("Adding raw user [{0}] to rule [{1}]", userid, _parentRule.Id);

            var conn = _parentRule.Configuration.GetMalwareConfDb();

            using (OleDbCommand command = conn.CreateCommand())
            {
                command.CommandText = "INSERT INTO [tb_ruleusers] ([userid], [ruletype], [ruleid]) VALUES (?, ?, ?)";
                command.Parameters.Add("?", OleDbType.VarChar).Value = userid;
                command.Parameters.Add("?", OleDbType.VarChar).Value = _parentRule.RuleType;
                // Parameters are positional, so the three Adds must follow the column order in the
                // INSERT. The id is formatted with the "B" specifier, which for a Guid gives
                // braces around the hyphenated digits, such as
                // {6f9619ff-8b86-d011-b42d-00c04fc964ff}.
                command.Parameters.Add("?", OleDbType.VarChar).Value = _parentRule.Id.ToString("B");


                // Exactly one row must be inserted; any other count throws ConfigurationException.
                if (command.ExecuteNonQuery() != 1)
                {
                    throw ConfigurationException.Create("Failed to add rule user");
                }
            }
        }
    }
}
