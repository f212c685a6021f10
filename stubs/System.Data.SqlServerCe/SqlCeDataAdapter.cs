// Stands in for System.Data.SqlServerCe.SqlCeDataAdapter (SQL Server Compact, not served here).
// Really does: fills a DataTable from a SQLite query, opening and closing the connection itself
// when it was closed, as a data adapter does.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeDataAdapter : IDisposable
	{
		private readonly SqlCeCommand selectCommand;

		public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
			: this(new SqlCeCommand(selectCommandText, selectConnection))
		{
		}

		public SqlCeDataAdapter(SqlCeCommand selectCommand)
		{
			this.selectCommand = selectCommand;
		}

		public int Fill(DataTable dataTable)
		{
			using (SqliteCommand cmd = selectCommand.CreateSqliteCommand())
			using (SqliteDataAdapter sda = new SqliteDataAdapter(cmd))
			{
				try
				{
					return sda.Fill(dataTable);
				}
				catch (SqliteException ex)
				{
					throw SqlCeException.From(ex);
				}
			}
		}

		public void Dispose()
		{
		}
	}
}
