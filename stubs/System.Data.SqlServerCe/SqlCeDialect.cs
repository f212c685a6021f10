// Part of the SQL Server Compact stand-in. Really does: turns the SQL CE dialect the callers write
// into SQLite's: TOP (n) becomes LIMIT n at the end of its SELECT, INFORMATION_SCHEMA.Tables reads
// sqlite_master, INSERT column lists lose their table prefixes and a parenthesized INSERT ... (SELECT)
// loses its parentheses, and in CREATE TABLE an int IDENTITY primary key becomes SQLite's integer
// key and text columns compare without case (SQL CE's default collation).
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
	internal static class SqlCeDialect
	{
		const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;

		static readonly Regex InfoSchemaTables = new Regex(@"\bINFORMATION_SCHEMA\.Tables\b", Opts);
		static readonly Regex CreateTable = new Regex(@"^\s*CREATE\s+TABLE\b", Opts);
		static readonly Regex IdentityKey = new Regex(@"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY\b", Opts);
		static readonly Regex TextType = new Regex(@"\bn?(var)?char\s*\(\s*\d+\s*\)|\bntext\b", Opts);
		static readonly Regex Insert = new Regex(@"^(?<head>\s*INSERT\s+INTO\s+[^\s(]+\s*)\((?<cols>[^)]*)\)(?<rest>.*)$", Opts);
		static readonly Regex QualifiedColumn = new Regex(@"(\[[^\]]+\]|\w+)\s*\.\s*(\[[^\]]+\]|\w+)", Opts);
		static readonly Regex ParenthesizedSelect = new Regex(@"^\s*\(\s*(?<sel>SELECT\b.*)\)\s*$", Opts);
		static readonly Regex Top = new Regex(@"\bSELECT\s+TOP\s*(\(\s*(?<n>\d+)\s*\)|(?<n>\d+))\s*", Opts);

		public static string ToSqlite(string sql)
		{
			if (sql == null)
				return null;

			sql = InfoSchemaTables.Replace(sql, "(SELECT [name] AS [TABLE_NAME] FROM sqlite_master WHERE [type] = 'table' AND [name] NOT LIKE 'sqlite_%')");

			if (CreateTable.IsMatch(sql))
			{
				sql = IdentityKey.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
				sql = TextType.Replace(sql, m => m.Value + " COLLATE NOCASE");
			}

			Match ins = Insert.Match(sql);
			if (ins.Success)
			{
				string cols = QualifiedColumn.Replace(ins.Groups["cols"].Value, "$2");
				string rest = ins.Groups["rest"].Value;
				Match sel = ParenthesizedSelect.Match(rest);
				if (sel.Success)
					rest = " " + sel.Groups["sel"].Value;
				sql = ins.Groups["head"].Value + "(" + cols + ")" + rest;
			}

			Match top;
			while ((top = Top.Match(sql)).Success)
			{
				string n = top.Groups["n"].Value;
				string before = sql.Substring(0, top.Index) + "SELECT ";
				string after = sql.Substring(top.Index + top.Length);
				int end = EndOfSelect(after);
				sql = before + after.Substring(0, end).TrimEnd() + " LIMIT " + n + (end < after.Length ? " " : "") + after.Substring(end);
			}

			return sql;
		}

		// Where the SELECT that starts the text ends: at the parenthesis that closes its subquery, or at
		// the end of the text (or a final semicolon).
		static int EndOfSelect(string text)
		{
			int depth = 0;
			bool quoted = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\'')
					quoted = !quoted;
				else if (quoted)
					continue;
				else if (c == '(')
					depth++;
				else if (c == ')')
				{
					if (depth == 0)
						return i;
					depth--;
				}
				else if (c == ';' && depth == 0)
					return i;
			}
			return text.Length;
		}
	}
}
