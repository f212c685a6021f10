// Stand-in for the native DLE logging COM library (DLELib: DLELogClass, DLEPropertyBagClass) that the log
// action plug-in (006) reports quarantined items to. What it really does here: Initialize takes the product's
// registrykey.ini (the native library finds its database through it) and a flush interval; Log appends one
// line per bag to Logs/dle.log in the folder of that file: the bag's names and values in the order written,
// tab-separated as name=value (a list of values is joined with '|', a row of a table with ',').
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DLELib
{
	public interface DLEPropertyBag
	{
		void Write(string pszPropName, ref object pVar);
	}

	public class DLEPropertyBagClass : DLEPropertyBag
	{
		internal readonly List<KeyValuePair<string, object>> Values = new List<KeyValuePair<string, object>>();

		public void Write(string pszPropName, ref object pVar)
		{
			Values.Add(new KeyValuePair<string, object>(pszPropName, pVar));
		}
	}

	public interface DLELog
	{
		void Initialize(string settingsFile, int flushSeconds);
		void Log(DLEPropertyBag bag);
	}

	public class DLELogClass : DLELog
	{
		string logFile;

		public void Initialize(string settingsFile, int flushSeconds)
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(settingsFile.Replace('\\', '/')));
			logFile = Path.Combine(Path.Combine(dir, "Logs"), "dle.log");
		}

		public void Log(DLEPropertyBag bag)
		{
			if (logFile == null)
				throw new InvalidOperationException("The DLE log is not initialized");
			StringBuilder line = new StringBuilder();
			foreach (KeyValuePair<string, object> v in ((DLEPropertyBagClass)bag).Values)
				line.Append(line.Length > 0 ? "\t" : "").Append(v.Key).Append('=').Append(Text(v.Value));
			Directory.CreateDirectory(Path.GetDirectoryName(logFile));
			lock (typeof(DLELogClass))
				File.AppendAllText(logFile, line + Environment.NewLine);
		}

		static string Text(object value)
		{
			Array a = value as Array;
			if (a == null)
				return Convert.ToString(value is DateTime ? ((DateTime)value).ToString("s") : value, CultureInfo.InvariantCulture);
			List<string> rows = new List<string>();
			if (a.Rank == 2)
				for (int i = 0; i < a.GetLength(0); i++)
				{
					List<string> cells = new List<string>();
					for (int j = 0; j < a.GetLength(1); j++)
						cells.Add(Text(a.GetValue(i, j)));
					rows.Add(string.Join(",", cells));
				}
			else
				foreach (object o in a)
					rows.Add(Text(o));
			return string.Join("|", rows);
		}
	}
}
