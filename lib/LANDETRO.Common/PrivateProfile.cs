using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace LANDETRO.Common
{
	/// <summary>
	/// The kernel32 profile functions that the product's INI helpers call, in managed code (kernel32
	/// is not there on Linux): same arguments and results. Sections and keys match without case;
	/// ';' starts a comment line.
	/// </summary>
	public static class PrivateProfile
	{
		public static bool WritePrivateProfileString(string section, string key, string val, string filename)
		{
			List<string> lines = File.Exists(filename) ? new List<string>(File.ReadAllLines(filename)) : new List<string>();
			int start = FindSection(lines, section);
			if (start < 0)
			{
				if (key == null || val == null)
					return true;
				lines.Add("[" + section + "]");
				lines.Add(key + "=" + val);
			}
			else
			{
				int end = start + 1;
				while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
					end++;
				int at = key == null ? -1 : FindKey(lines, start + 1, end, key);
				if (key == null)
					lines.RemoveRange(start, end - start);
				else if (at >= 0 && val == null)
					lines.RemoveAt(at);
				else if (at >= 0)
					lines[at] = key + "=" + val;
				else if (val != null)
				{
					while (end > start + 1 && lines[end - 1].Trim().Length == 0)
						end--;
					lines.Insert(end, key + "=" + val);
				}
			}
			File.WriteAllLines(filename, lines.ToArray());
			return true;
		}

		public static int GetPrivateProfileInt(string section, string key, int dflt, string filename)
		{
			string val = ReadValue(section, key, filename);
			if (val == null)
				return dflt;
			Match m = Regex.Match(val, @"^[+-]?\d+");
			int result;
			return m.Success && int.TryParse(m.Value, out result) ? result : 0;
		}

		public static int GetPrivateProfileString(string section, string key, string dflt, System.Text.StringBuilder buf, int nBufLen, string filename)
		{
			string val = ReadValue(section, key, filename) ?? dflt ?? "";
			if (val.Length > nBufLen - 1)
				val = val.Substring(0, Math.Max(nBufLen - 1, 0));
			buf.Length = 0;
			buf.Append(val);
			return val.Length;
		}

		private static string ReadValue(string section, string key, string filename)
		{
			if (!File.Exists(filename))
				return null;
			List<string> lines = new List<string>(File.ReadAllLines(filename));
			int start = FindSection(lines, section);
			if (start < 0)
				return null;
			int end = start + 1;
			while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
				end++;
			int at = FindKey(lines, start + 1, end, key);
			if (at < 0)
				return null;
			string val = lines[at].Substring(lines[at].IndexOf('=') + 1).Trim();
			if (val.Length >= 2 && (val[0] == '"' || val[0] == '\'') && val[val.Length - 1] == val[0])
				val = val.Substring(1, val.Length - 2);
			return val;
		}

		private static int FindSection(List<string> lines, string section)
		{
			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i].Trim();
				if (line.StartsWith("[") && line.EndsWith("]") && string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}

		private static int FindKey(List<string> lines, int from, int to, string key)
		{
			for (int i = from; i < to; i++)
			{
				string line = lines[i].TrimStart();
				int eq = line.IndexOf('=');
				if (!line.StartsWith(";") && eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}
	}
}
