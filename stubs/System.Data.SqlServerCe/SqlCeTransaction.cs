// Stands in for System.Data.SqlServerCe.SqlCeTransaction (SQL Server Compact, not served here).
// Really does: a SQLite transaction on the connection.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeTransaction : IDisposable
	{
		internal readonly SqliteTransaction Inner;

		internal SqlCeTransaction(SqliteTransaction inner)
		{
			Inner = inner;
		}

		public void Commit()
		{
			Inner.Commit();
		}

		public void Rollback()
		{
			Inner.Rollback();
		}

		public void Dispose()
		{
			Inner.Dispose();
		}
	}
}
