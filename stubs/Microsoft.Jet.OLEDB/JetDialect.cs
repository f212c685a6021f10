// Part of the Jet OLE DB provider stand-in. Really does: turns the few Jet SQL forms that the callers write and SQLite
// does not read into SQLite's: "SELECT @@IDENTITY" reads the connection's last inserted row id; "SELECT TOP n" gets
// "LIMIT n" at the end of the statement; a table prefix on a column that UPDATE sets is dropped; a named parameter
// marker ("@p1", which Jet binds by position like "?") becomes "?"; a COUNTER column of CREATE TABLE (Jet's numbering) becomes
// INTEGER, which SQLite numbers as the row id when it is the primary key. Text in quotes or brackets is left as it is.
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Jet.OLEDB
{
	internal static class JetDialect
	{
		const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;

		static readonly Regex Top = new Regex(@"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s+(\d+)\s+(.*?)(\s*;?\s*)$", Opts);
		static readonly Regex Update = new Regex(@"^(\s*UPDATE\s+.*?\s+SET\s+)(.*?)(\s+WHERE\s+.*)?$", Opts);
		static readonly Regex Counter = new Regex(@"^(\s*CREATE\s+TABLE\s.*?[\s)\]])COUNTER\b", Opts);
		static readonly Regex SetColumn = new Regex(@"(^|,)\s*(\[[^\]]+\]|\w+)\s*\.\s*(\[[^\]]+\]|\w+)\s*=", Opts);

		public static string ToSqlite(string sql)
		{
			if (sql == null)
				return null;

			sql = Markers(sql);

			Match top = Top.Match(sql);
			if (top.Success)
				sql = top.Groups[1].Value + top.Groups[3].Value + " LIMIT " + top.Groups[2].Value + top.Groups[4].Value;

			sql = Counter.Replace(sql, "$1INTEGER");

			Match update = Update.Match(sql);
			if (update.Success)
				sql = update.Groups[1].Value + SetColumn.Replace(update.Groups[2].Value, "$1 $3 =") + update.Groups[3].Value;

			return sql;
		}

		// @@IDENTITY and the named parameter markers, outside quoted text and bracketed names.
		static string Markers(string sql)
		{
			StringBuilder sb = new StringBuilder(sql.Length);
			char quote = '\0';
			for (int i = 0; i < sql.Length; i++)
			{
				char c = sql[i];
				if (quote != '\0')
				{
					if (c == quote)
						quote = '\0';
				}
				else if (c == '\'' || c == '"')
					quote = c;
				else if (c == '[')
					quote = ']';
				else if (c == '@')
				{
					if (string.Compare(sql, i, "@@IDENTITY", 0, 10, StringComparison.OrdinalIgnoreCase) == 0)
					{
						sb.Append("last_insert_rowid()");
						i += 9;
						continue;
					}
					int end = i + 1;
					while (end < sql.Length && (char.IsLetterOrDigit(sql[end]) || sql[end] == '_'))
						end++;
					if (end > i + 1)
					{
						sb.Append('?');
						i = end - 1;
						continue;
					}
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
