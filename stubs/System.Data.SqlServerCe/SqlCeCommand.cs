// Stands in for System.Data.SqlServerCe.SqlCeCommand (SQL Server Compact, not served here).
// Really does: runs the command on SQLite. The SQL CE dialect the callers write is turned into
// SQLite's (SqlCeDialect); the "?" markers are bound by position; SQLite errors become SqlCeException.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeCommand : IDisposable
	{
		private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

		public SqlCeCommand()
		{
		}

		public SqlCeCommand(string commandText)
		{
			CommandText = commandText;
		}

		public SqlCeCommand(string commandText, SqlCeConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public string CommandText { get; set; }

		public SqlCeConnection Connection { get; set; }

		public SqlCeTransaction Transaction { get; set; }

		public SqlCeParameterCollection Parameters
		{
			get { return parameters; }
		}

		public int ExecuteNonQuery()
		{
			using (SqliteCommand cmd = CreateSqliteCommand())
			{
				try
				{
					return cmd.ExecuteNonQuery();
				}
				catch (SqliteException ex)
				{
					throw SqlCeException.From(ex);
				}
			}
		}

		public object ExecuteScalar()
		{
			using (SqliteCommand cmd = CreateSqliteCommand())
			{
				try
				{
					return cmd.ExecuteScalar();
				}
				catch (SqliteException ex)
				{
					throw SqlCeException.From(ex);
				}
			}
		}

		public SqlCeDataReader ExecuteReader()
		{
			SqliteCommand cmd = CreateSqliteCommand();
			try
			{
				return new SqlCeDataReader(cmd, cmd.ExecuteReader());
			}
			catch (SqliteException ex)
			{
				cmd.Dispose();
				throw SqlCeException.From(ex);
			}
		}

		internal SqliteCommand CreateSqliteCommand()
		{
			if (Connection == null)
				throw new InvalidOperationException("Connection property has not been initialized.");
			SqliteCommand cmd = new SqliteCommand(SqlCeDialect.ToSqlite(CommandText), Connection.Inner);
			if (Transaction != null)
				cmd.Transaction = Transaction.Inner;
			foreach (SqlCeParameter p in parameters.Items)
			{
				// Unnamed: SQLite binds unnamed parameters to the "?" markers in order.
				SqliteParameter sp = new SqliteParameter();
				sp.Value = p.Value ?? DBNull.Value;
				cmd.Parameters.Add(sp);
			}
			return cmd;
		}

		public void Dispose()
		{
		}
	}
}
