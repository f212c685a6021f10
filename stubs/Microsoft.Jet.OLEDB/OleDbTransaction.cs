// Stands in for System.Data.OleDb.OleDbTransaction (Mono does not implement OleDb). Really does: a SQLite
// transaction on the connection's database.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Microsoft.Jet.OLEDB
{
	public sealed class OleDbTransaction : DbTransaction
	{
		private readonly OleDbConnection connection;
		internal readonly SqliteTransaction Inner;

		internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner)
		{
			this.connection = connection;
			Inner = inner;
		}

		public new OleDbConnection Connection
		{
			get { return connection; }
		}

		protected override DbConnection DbConnection
		{
			get { return connection; }
		}

		public override IsolationLevel IsolationLevel
		{
			get { return Inner.IsolationLevel; }
		}

		public override void Commit()
		{
			Inner.Commit();
		}

		public override void Rollback()
		{
			Inner.Rollback();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
