/*
 * Models a keyword condition as an ordered list of keywords, each carrying an ExpressionOperator
 * whose bracket flags and Or/And/Not part drive the text rendering. Equality and hashing both go
 * through ToString, so two conditions are equal when they render the same text. CompareTo orders
 * conditions by keyword count first, then by their keywords sorted by text and operator.
 * AddKeyword appends a keyword and sets IsModified.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MailEssentials.Configuration.Sections
{
    public class KeyCheckKeyword : System.IEquatable<KeyCheckKeyword>
    {
        public string Keyword { get; set; }
        public ExpressionOperator Operator { get; set; }

        /// <summary>
        /// A default keyword is empty text joined with Or.
        /// </summary>
        public KeyCheckKeyword()
        {
            Keyword = string.Empty;
            Operator = ExpressionOperator.Or;
        }

        public KeyCheckKeyword(ExpressionOperator op, string keyword)
        {
            Keyword = keyword;
            Operator = op;
        }

        /// <summary>
        /// Two keywords match only when both the operator and the exact, case-sensitive text are
        /// equal; List.Contains and Remove in CompareTo rely on this.
        /// </summary>
        public bool Equals(KeyCheckKeyword other)
        {
            if (other.Operator == Operator && other.Keyword.Equals(Keyword))
                return true;

            return false;
        }
    }

    public class KeyCheckCondition : System.IComparable<KeyCheckCondition>
    {
        public KeyCheckCondition()
        {
            Keywords = new List<KeyCheckKeyword>();
        }

        public List<KeyCheckKeyword> Keywords { get; private set; }

        /// <summary>
        /// Adds a new keyword to the condition including a <see cref="ExpressionOperator"/>
        /// </summary>
        public void AddKeyword(ExpressionOperator op, string keyword)
        {
            Keywords.Add(new KeyCheckKeyword(op, keyword));
            IsModified = true;
        }

        public bool IsModified { get; set; }

        /// <summary>
        /// Conditions with different keyword counts are ordered by count alone, for example 3
        /// keywords against 2 gives 1.
        /// </summary>
        public int CompareTo(KeyCheckCondition other)
        {
            // Check if equal number of keywords
            if (Keywords.Count != other.Keywords.Count)
                return Keywords.Count - other.Keywords.Count;

            // A copy is taken so that removing matches does not alter the other condition's list.
            List<KeyCheckKeyword> list = new List<KeyCheckKeyword>(other.Keywords);

            foreach (var keyword in Keywords)
            {
                // Each match removes one entry, so repeated keywords must appear the same number
                // of times on both sides.
                if (list.Contains(keyword))
                    list.Remove(keyword);
                else
                {
                    // Order by the sorted keywords
                    return CompareSorted(other);
                }
            }

            // If 0, all keywords exist in list
            if (list.Count == 0)
                return 0;

            return 1;
        }

        /// <summary>
        /// Sorts both keyword lists by ordinal text and then by operator and compares them
        /// pairwise; for example {b, a} against {a, c} sorts to a,b and a,c, and "b" against "c"
        /// gives a negative result.
        /// </summary>
        private int CompareSorted(KeyCheckCondition other)
        {
            var mine = Keywords.OrderBy(k => k.Keyword, System.StringComparer.Ordinal).ThenBy(k => k.Operator).ToList();
            var theirs = other.Keywords.OrderBy(k => k.Keyword, System.StringComparer.Ordinal).ThenBy(k => k.Operator).ToList();
            for (int i = 0; i < mine.Count && i < theirs.Count; i++)
            {
                int c = string.CompareOrdinal(mine[i].Keyword, theirs[i].Keyword);
                if (c == 0)
                    c = mine[i].Operator.CompareTo(theirs[i].Operator);
                if (c != 0)
                    return c;
            }
            // When one sorted list is a prefix of the other, the shorter one sorts first.
            return mine.Count - theirs.Count;
        }

        /// <summary>
        /// Builds the display text, for example Or "a" followed by And "b c" gives a AND "b c",
        /// with keywords containing a space quoted.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(50);

            for (int i = 0; i < Keywords.Count; i++)
            {
                // The operator is only written before the second and later keywords, so the first
                // keyword contributes just its bracket flags.
                var op = Keywords[i].Operator;
                var keyword = Keywords[i].Keyword;

                // Add brackets
                if ((op & ExpressionOperator.LeftBracket) != 0)
                {
                    sb.Append("(");
                }

                // If not first keyword
                if (i > 0)
                {
                    // Remove brackets order to do a switch / case
                    switch (op & ~(ExpressionOperator.LeftBracket | ExpressionOperator.RightBracket))
                    {
                        // The bracket bits are masked off before the switch, so a combined value
                        // such as And with LeftBracket still yields " AND ".
                        case ExpressionOperator.Or:
                            sb.Append(" OR ");
                            break;
                        case ExpressionOperator.And:
                            sb.Append(" AND ");
                            break;
                        case ExpressionOperator.Not:
                            sb.Append(" NOT ");
                            break;
                    }
                }

                // Does keyword contains a space?
                if (keyword.Contains(' '))
                    sb.AppendFormat("\"{0}\"", keyword);
                else
                    sb.Append(keyword);

                // Add brackets
                if ((op & ExpressionOperator.RightBracket) != 0)
                {
                    sb.Append(")");
                }
            }

            return sb.ToString();
        }

        public override int GetHashCode()
        {
            string str = ToString();
            // The hash comes from the rendered text so that it agrees with Equals.
            return str.GetHashCode();
        }

        /// <summary>
        /// Because Equals compares rendered text, a single keyword compares equal whichever
        /// operator it carries, since that operator is never rendered.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Hash code is calculated by a call to ToString
            // So Equals compares the string representations
            return obj is KeyCheckCondition && obj.ToString() == ToString();
        }

        /// <summary>
        /// Add a new keyword without bracket open or close.
        /// To add with bracket, use the overload.
        /// </summary>
        public void AddKeyword(string keyword)
        {
            // Plain keywords are joined with Or.
            AddKeyword(ExpressionOperator.Or, keyword);
        }
    }
}
