// Stands in for System.Data.OleDb.OleDbCommand with the Jet provider (Mono does not implement OleDb). Really does:
// runs the command on the connection's SQLite database. The few Jet SQL forms that SQLite does not read are turned
// into SQLite's (JetDialect); Jet binds parameters by position, so every marker ("?" or a name) takes the
// parameters in the order they were added. SQLite errors become OleDbException.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Microsoft.Jet.OLEDB
{
	public sealed class OleDbCommand : DbCommand
	{
		private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();
		private OleDbConnection connection;
		private OleDbTransaction transaction;

		public OleDbCommand()
		{
		}

		public OleDbCommand(string cmdText)
		{
			CommandText = cmdText;
		}

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			CommandText = cmdText;
			this.connection = connection;
		}

		public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction)
			: this(cmdText, connection)
		{
			this.transaction = transaction;
		}

		public override string CommandText { get; set; }

		public override int CommandTimeout { get; set; } = 30;

		public override CommandType CommandType { get; set; } = CommandType.Text;

		public override bool DesignTimeVisible { get; set; }

		public override UpdateRowSource UpdatedRowSource { get; set; }

		public new OleDbConnection Connection
		{
			get { return connection; }
			set { connection = value; }
		}

		protected override DbConnection DbConnection
		{
			get { return connection; }
			set { connection = (OleDbConnection)value; }
		}

		public new OleDbTransaction Transaction
		{
			get { return transaction; }
			set { transaction = value; }
		}

		protected override DbTransaction DbTransaction
		{
			get { return transaction; }
			set { transaction = (OleDbTransaction)value; }
		}

		public new OleDbParameterCollection Parameters
		{
			get { return parameters; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return parameters; }
		}

		public new OleDbParameter CreateParameter()
		{
			return new OleDbParameter();
		}

		protected override DbParameter CreateDbParameter()
		{
			return CreateParameter();
		}

		public override int ExecuteNonQuery()
		{
			using (SqliteCommand cmd = CreateSqliteCommand())
			{
				try
				{
					return cmd.ExecuteNonQuery();
				}
				catch (SqliteException ex)
				{
					throw OleDbException.From(ex);
				}
			}
		}

		public override object ExecuteScalar()
		{
			using (SqliteCommand cmd = CreateSqliteCommand())
			{
				try
				{
					return OleDbDataReader.AsJet(cmd.ExecuteScalar());
				}
				catch (SqliteException ex)
				{
					throw OleDbException.From(ex);
				}
			}
		}

		public new OleDbDataReader ExecuteReader()
		{
			return ExecuteReader(CommandBehavior.Default);
		}

		public new OleDbDataReader ExecuteReader(CommandBehavior behavior)
		{
			SqliteCommand cmd = CreateSqliteCommand();
			try
			{
				return new OleDbDataReader(cmd, cmd.ExecuteReader(behavior));
			}
			catch (SqliteException ex)
			{
				cmd.Dispose();
				throw OleDbException.From(ex);
			}
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return ExecuteReader(behavior);
		}

		public OleDbCommand Clone()
		{
			OleDbCommand clone = new OleDbCommand(CommandText, connection, transaction);
			clone.CommandTimeout = CommandTimeout;
			clone.CommandType = CommandType;
			foreach (OleDbParameter p in parameters)
				clone.Parameters.Add(p.Clone());
			return clone;
		}

		public override void Prepare()
		{
		}

		public override void Cancel()
		{
		}

		private SqliteCommand CreateSqliteCommand()
		{
			if (connection == null)
				throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
			SqliteCommand cmd = new SqliteCommand(JetDialect.ToSqlite(CommandText), connection.Inner);
			cmd.CommandTimeout = CommandTimeout;
			if (transaction != null)
				cmd.Transaction = transaction.Inner;
			foreach (OleDbParameter p in parameters)
			{
				// Unnamed: SQLite binds unnamed parameters to the "?" markers in order.
				SqliteParameter sp = new SqliteParameter();
				sp.Value = p.Value ?? DBNull.Value;
				cmd.Parameters.Add(sp);
			}
			return cmd;
		}
	}
}
