/*
 * Base class for keyword conditions that belong to one keyword filtering rule. It gives derived
 * classes that rule and a helper that queries a named table in the malware configuration database
 * for the rule's rows.
 */
using System.Data.OleDb;

namespace MailEssentials.Configuration.Sections
{
    public abstract class ContentCheckingConditionsBase : ConditionsCollectionBase
    {
        readonly KeywordFilteringRule _rule;

        protected ContentCheckingConditionsBase(KeywordFilteringRule rule, IConfiguration configuration)
            : base(configuration)
        {
            // The rule supplies the id that links each condition row to its parent rule.
            _rule = rule;
        }

        protected KeywordFilteringRule Rule
        {
            get { return _rule; }
        }

        protected void LoadFromTable(string tableName)
        {
            var conn = Configuration.GetMalwareConfDb();
            using (var cmd = conn.CreateCommand())
            {
                // The table name is formatted into the SQL text, while the parent id, the rule's
                // GUID in braces, is passed as a positional parameter.
                cmd.CommandText = string.Format("SELECT [words], [operand] FROM [{0}] WHERE [parent_id]=?", tableName);
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = Rule.Id.ToString("B");
                var reader = cmd.ExecuteReader();
                // A null reader ends the load with nothing read.
                if (reader == null)
                {
                    return;
                }

                using (reader)
                {
                    while (reader.Read())
                    {
                    }
                }
            }
        }
    }
}
