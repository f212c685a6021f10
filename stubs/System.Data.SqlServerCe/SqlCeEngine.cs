// Stands in for System.Data.SqlServerCe.SqlCeEngine (SQL Server Compact, not served here).
// Really does: CreateDatabase creates an empty SQLite database file at the connection string's
// Data Source, and fails when the file already exists, as SQL CE does.
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeEngine : IDisposable
	{
		private readonly string dataSource;

		public SqlCeEngine(string connectionString)
		{
			dataSource = GetDataSource(connectionString);
		}

		public void CreateDatabase()
		{
			if (File.Exists(dataSource))
				throw new SqlCeException("The database file already exists: " + dataSource, -2147467259, 25114);
			SqliteConnection.CreateFile(dataSource);
		}

		public void Dispose()
		{
		}

		// The "Data Source" of a SQL CE connection string; the other (SSCE:) keys have no SQLite meaning.
		// The native SQLite library does not see Mono's path mapping, so Windows separators are turned here.
		internal static string GetDataSource(string connectionString)
		{
			foreach (string part in connectionString.Split(';'))
			{
				int eq = part.IndexOf('=');
				if (eq > 0 && string.Equals(part.Substring(0, eq).Trim(), "Data Source", StringComparison.OrdinalIgnoreCase))
				{
					string path = part.Substring(eq + 1).Trim();
					if (Path.DirectorySeparatorChar == '/')
						path = path.Replace('\\', '/');
					return path;
				}
			}
			throw new ArgumentException("No Data Source in the connection string");
		}
	}
}
