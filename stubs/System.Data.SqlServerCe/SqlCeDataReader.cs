// Stands in for System.Data.SqlServerCe.SqlCeDataReader (SQL Server Compact, not served here).
// Really does: reads the rows of a SQLite query.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeDataReader : IDisposable
	{
		private readonly SqliteCommand command;
		private readonly SqliteDataReader reader;

		internal SqlCeDataReader(SqliteCommand command, SqliteDataReader reader)
		{
			this.command = command;
			this.reader = reader;
		}

		public object this[int ordinal]
		{
			get { return reader[ordinal]; }
		}

		public bool Read()
		{
			return reader.Read();
		}

		public void Close()
		{
			reader.Close();
			command.Dispose();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
