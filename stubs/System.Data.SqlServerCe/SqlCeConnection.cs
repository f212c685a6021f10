// Stands in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact, not served here).
// Really does: opens the .sdf file as a SQLite database through Mono.Data.Sqlite. Like SQL CE, it
// does not create a missing file on Open (SqlCeEngine.CreateDatabase does).
using System;
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeConnection : IDisposable
	{
		internal readonly SqliteConnection Inner;

		public SqlCeConnection(string connectionString)
		{
			Inner = new SqliteConnection("Data Source=" + SqlCeEngine.GetDataSource(connectionString) + ";Version=3;FailIfMissing=True;");
		}

		public ConnectionState State
		{
			get { return Inner.State; }
		}

		public void Open()
		{
			try
			{
				Inner.Open();
			}
			catch (SqliteException ex)
			{
				throw SqlCeException.From(ex);
			}
		}

		public void Close()
		{
			Inner.Close();
		}

		public SqlCeCommand CreateCommand()
		{
			return new SqlCeCommand(null, this);
		}

		public SqlCeTransaction BeginTransaction()
		{
			return new SqlCeTransaction(Inner.BeginTransaction());
		}

		public void Dispose()
		{
			Inner.Dispose();
		}
	}
}
