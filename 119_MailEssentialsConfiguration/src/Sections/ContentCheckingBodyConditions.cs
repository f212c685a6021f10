/*
 * Stores body keyword conditions for one keyword filtering rule in tb_contcheck_body_list, under
 * the rule's braced id. AddCondition writes each keyword of a condition as a separate row inside a
 * single transaction. It commits only after every insert affects a row, and otherwise rolls back
 * and rethrows. It does not touch the base class's in-memory dictionary, so added conditions are
 * not tracked there.
 */
using System;
using System.Data.OleDb;
using MailEssentials.Utilities;

namespace MailEssentials.Configuration.Sections
{
    public class ContentCheckingBodyConditions : ContentCheckingConditionsBase
    {
        public ContentCheckingBodyConditions(KeywordFilteringRule rule, IConfiguration configuration)
            : base(rule, configuration)
        {
        }

        public override void Load()
        {
            LoadFromTable("tb_contcheck_body_list");
        }

        public override void AddCondition(KeyCheckCondition condition)
        {
            var conn = Configuration.GetMalwareConfDb();
            var transaction = conn.BeginTransaction();

            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.Transaction = transaction;
                    cmd.CommandText = string.Format(
                        "INSERT INTO [tb_contcheck_body_list] ([parent_id], [words], [operand]) VALUES (@p0, @p1, @02)");
                    // The "B" format writes the GUID in braces, the same form CreateRuleEntry uses
                    // for rule ids.
                    cmd.Parameters.Add("@p0", OleDbType.VarChar).Value = Rule.Id.ToString("B");

                    foreach (var keyword in condition.Keywords)
                    {
                        // The command is reused for each keyword. Every parameter after the parent
                        // id is removed here, so each pass binds exactly three values in the
                        // positional order OLE DB expects.
                        while (cmd.Parameters.Count > 1)
                        {
                            cmd.Parameters.RemoveAt(cmd.Parameters.Count - 1);
                        }

                        cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = keyword.Keyword;
                        cmd.Parameters.Add("@p2", OleDbType.UnsignedInt).Value = keyword.Operator;

                        // Zero affected rows aborts the loop, and the catch block then undoes
                        // every keyword already inserted.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            throw ConfigurationException.Create("Failed to add keyword to malware content checking");
                        }
                    }
                    // Nothing is committed until all of the condition's keywords have been
                    // inserted.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
        }
    }
}
