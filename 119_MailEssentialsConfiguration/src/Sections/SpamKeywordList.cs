using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Text;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// The spam keyword conditions of one part of the message (subject or body), stored in the [antispam] row 1
    /// as two blobs: the keywords (UTF-16, each closed by a 00 00 pair) and one 32-bit operand per keyword.
    /// An operand holds the operator flags of <see cref="ExpressionOperator"/> in its high byte
    /// (LeftBracket on the first keyword of a condition, RightBracket on the last, And / Not for the link to the keyword before)
    /// and the keyword's index in the low 24 bits.
    /// </summary>
    public abstract class SpamConditionsBase : ConditionsCollectionBase
    {
        const uint OperatorMask = 0xFF000000;

        protected SpamConditionsBase(IConfiguration configuration)
            : base(configuration)
        {
        }

        /// <summary>Name of the operand blob column</summary>
        protected abstract string OperandName { get; }

        /// <summary>Name of the keyword blob column</summary>
        protected abstract string PartName { get; }

        /// <summary>UPDATE statement taking the keyword blob and the operand blob</summary>
        protected abstract string UpdateQuery { get; }

        public override void Load()
        {
            Conditions.Clear();

            OleDbConnection connection = Configuration.GetAntispamConfDb();
            List<string> keywords;
            List<uint> operands;
            using (Stream stream = SpamKeyCheckSettings.GetStreamForAntispamFieldBlob(connection, PartName))
            {
                keywords = SpamKeyCheckSettings.ParseStringListFromStream(stream);
            }
            using (Stream stream = SpamKeyCheckSettings.GetStreamForAntispamFieldBlob(connection, OperandName))
            {
                operands = SpamKeyCheckSettings.ParseUintListFromStream(stream);
            }

            KeyCheckCondition condition = null;
            for (int i = 0; i < keywords.Count && i < operands.Count; i++)
            {
                ExpressionOperator op = (ExpressionOperator)(operands[i] & OperatorMask);
                if (condition != null && (op & ExpressionOperator.LeftBracket) != 0)
                {
                    Keep(condition);
                    condition = null;
                }
                if (condition == null)
                {
                    condition = new KeyCheckCondition();
                }
                // the brackets only mark where a condition starts and ends
                condition.AddKeyword(op & ~(ExpressionOperator.LeftBracket | ExpressionOperator.RightBracket), keywords[i]);
                if ((op & ExpressionOperator.RightBracket) != 0)
                {
                    Keep(condition);
                    condition = null;
                }
            }
            if (condition != null)
            {
                Keep(condition);
            }
        }

        void Keep(KeyCheckCondition condition)
        {
            condition.IsModified = false;
            if (!Conditions.ContainsKey(condition))
            {
                Conditions.Add(condition, EntryState.Unmodified);
            }
        }

        /// <summary>
        /// Writes all conditions back into the keyword and operand blobs.
        /// </summary>
        protected override void SaveChanges()
        {
            MemoryStream keywordData = new MemoryStream();
            MemoryStream operandData = new MemoryStream();
            uint index = 0;
            foreach (KeyCheckCondition condition in Conditions.Keys)
            {
                for (int i = 0; i < condition.Keywords.Count; i++)
                {
                    KeyCheckKeyword keyword = condition.Keywords[i];
                    ExpressionOperator op = keyword.Operator & ~(ExpressionOperator.LeftBracket | ExpressionOperator.RightBracket);
                    if (i == 0)
                    {
                        op |= ExpressionOperator.LeftBracket;
                    }
                    if (i == condition.Keywords.Count - 1)
                    {
                        op |= ExpressionOperator.RightBracket;
                    }

                    byte[] text = Encoding.Unicode.GetBytes(keyword.Keyword);
                    keywordData.Write(text, 0, text.Length);
                    keywordData.WriteByte(0);
                    keywordData.WriteByte(0);

                    uint operand = (uint)op | (index++ & ~OperatorMask);
                    operandData.Write(new byte[] { (byte)operand, (byte)(operand >> 8), (byte)(operand >> 16), (byte)(operand >> 24) }, 0, 4);
                }
            }

            Log.Info("Saving spam {0} conditions ({1} keywords)", PartName, index);
            using (OleDbCommand command = Configuration.GetAntispamConfDb().CreateCommand())
            {
                command.CommandText = UpdateQuery;
                command.Parameters.Add("?", OleDbType.LongVarBinary).Value = keywordData.ToArray();
                command.Parameters.Add("?", OleDbType.LongVarBinary).Value = operandData.ToArray();
                if (command.ExecuteNonQuery() == 0)
                {
                    throw ConfigurationException.Create("Failed to save spam " + PartName + " conditions");
                }
            }

            base.SaveChanges();
            foreach (KeyCheckCondition condition in Conditions.Keys)
            {
                condition.IsModified = false;
            }
        }
    }
}
