/*
 * Stands in for GFIMDBLib, the product's native COM library whose GMDB object (interface IGFIDB3)
 * opens the configuration rules database and keeps its update sequence numbers: counters that go
 * up whenever the rules change (TriggerUSNUpdate), so services that poll GetDBValue(1) know when
 * to read their settings again.
 * What this one really does: it keeps the counters in a small text file beside the database,
 * "<DBPATH>.usn", one "id=value" line per counter, read on every GetDBValue and rewritten on every
 * update, so the values survive restarts and every GMDB opened on the same database sees the same
 * numbers. A counter never written reads 0. It does not open or create the database itself.
 * Only the members the configuration service calls are here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GFIMDBLib
{
	public interface IGFIDB3
	{
		void Open(int lAccess, string bstrParams);

		object GetDBValue(int iValueID);

		void TriggerUSNUpdate();
	}

	public class GMDBClass : IGFIDB3
	{
		// Access flags passed to Open (the callers' GFIDB_READ / GFIDB_WRITE / GFIDB_CREATE).
		const int ACCESS_READ = 1;
		const int ACCESS_WRITE = 2;
		const int ACCESS_CREATE = 4;

		// Counter ids: 1 is the database's update sequence number.
		const int VALUE_USN = 1;

		static readonly object counterLock = new object();

		string counterFile;
		int access;

		public void Open(int lAccess, string bstrParams)
		{
			string dbPath = null;
			foreach (string part in (bstrParams ?? "").Split(';'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0 && part.Substring(0, eq).Trim().Equals("DBPATH", StringComparison.OrdinalIgnoreCase))
					dbPath = part.Substring(eq + 1).Trim();
			}
			if (string.IsNullOrEmpty(dbPath))
				throw new ArgumentException("DBPATH is missing from the open parameters", "bstrParams");
			if ((lAccess & ACCESS_CREATE) == 0 && !File.Exists(dbPath))
				throw new FileNotFoundException("Database not found", dbPath);

			counterFile = dbPath + ".usn";
			access = lAccess;
		}

		public object GetDBValue(int iValueID)
		{
			CheckAccess(ACCESS_READ);
			if (iValueID != VALUE_USN)
				throw new ArgumentException("Unknown database value " + iValueID, "iValueID");
			lock (counterLock)
			{
				int value;
				ReadCounters().TryGetValue(iValueID, out value);
				return value;
			}
		}

		public void TriggerUSNUpdate()
		{
			CheckAccess(ACCESS_WRITE);
			lock (counterLock)
			{
				Dictionary<int, int> counters = ReadCounters();
				int usn;
				counters.TryGetValue(VALUE_USN, out usn);
				counters[VALUE_USN] = unchecked(usn + 1);

				using (StreamWriter writer = new StreamWriter(counterFile, false))
				{
					foreach (KeyValuePair<int, int> kv in counters)
						writer.WriteLine(kv.Key.ToString(CultureInfo.InvariantCulture) + "=" + kv.Value.ToString(CultureInfo.InvariantCulture));
				}
			}
		}

		void CheckAccess(int needed)
		{
			if (counterFile == null)
				throw new InvalidOperationException("The database is not open");
			if ((access & needed) == 0)
				throw new UnauthorizedAccessException("The database was not opened for this access");
		}

		Dictionary<int, int> ReadCounters()
		{
			Dictionary<int, int> counters = new Dictionary<int, int>();
			if (!File.Exists(counterFile))
				return counters;
			foreach (string line in File.ReadAllLines(counterFile))
			{
				int eq = line.IndexOf('=');
				int id, value;
				if (eq > 0
					&& int.TryParse(line.Substring(0, eq), NumberStyles.Integer, CultureInfo.InvariantCulture, out id)
					&& int.TryParse(line.Substring(eq + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
					counters[id] = value;
			}
			return counters;
		}
	}
}
