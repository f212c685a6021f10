// Stands in for System.Data.OleDb.OleDbConnection with the Jet provider (Access databases; Mono does not implement
// OleDb and there is no Jet engine here). Really does: opens the file that "Data Source" names as a SQLite database
// through Mono.Data.Sqlite. Like Jet, it does not create a missing file on Open; backslashes in the path are taken
// as folder separators, as MONO_IOMAP does for the program's own file calls.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace Microsoft.Jet.OLEDB
{
	public sealed class OleDbConnection : DbConnection
	{
		private string connectionString = "";
		private SqliteConnection inner;

		public OleDbConnection()
		{
		}

		public OleDbConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public override string ConnectionString
		{
			get { return connectionString; }
			set
			{
				if (State != ConnectionState.Closed)
					throw new InvalidOperationException("The connection is open.");
				connectionString = value ?? "";
				if (inner != null)
					inner.Dispose();
				inner = null;
			}
		}

		public override string DataSource
		{
			get { return new OleDbConnectionStringBuilder(connectionString).DataSource; }
		}

		public override string Database
		{
			get { return ""; }
		}

		public override string ServerVersion
		{
			get { return "04.00.0000"; }
		}

		public override ConnectionState State
		{
			get { return inner == null ? ConnectionState.Closed : inner.State; }
		}

		internal SqliteConnection Inner
		{
			get
			{
				if (inner == null || inner.State != ConnectionState.Open)
					throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is closed.");
				return inner;
			}
		}

		public override void Open()
		{
			if (State == ConnectionState.Open)
				throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
			string path = DataSource;
			if (string.IsNullOrEmpty(path))
				throw new OleDbException("No data source was given.", null);
			if (Path.DirectorySeparatorChar == '/')
				path = path.Replace('\\', '/');
			if (!File.Exists(path))
				throw new OleDbException(string.Format("Could not find file '{0}'.", Path.GetFullPath(path)), null);
			// "Default Timeout": how long a statement waits for another connection's lock, as Jet waits for a locked page.
			inner = new SqliteConnection("Data Source=" + path + ";Version=3;FailIfMissing=True;BinaryGUID=False;Default Timeout=30");
			try
			{
				inner.Open();
			}
			catch (SqliteException ex)
			{
				inner.Dispose();
				inner = null;
				throw OleDbException.From(ex);
			}
		}

		public override void Close()
		{
			if (inner != null)
			{
				inner.Dispose();
				inner = null;
			}
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		public new OleDbTransaction BeginTransaction()
		{
			return (OleDbTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
		}

		public new OleDbTransaction BeginTransaction(IsolationLevel isolationLevel)
		{
			return (OleDbTransaction)BeginDbTransaction(isolationLevel);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new OleDbTransaction(this, Inner.BeginTransaction());
		}

		// Jet's schema rowsets; only the constraint column usage that 033 reads to drop relationships: SQLite has no
		// named constraints, so the rowset has its columns and no rows.
		public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
		{
			if (schema != System.Data.OleDb.OleDbSchemaGuid.Constraint_Column_Usage)
				throw new NotSupportedException("Schema rowset " + schema + " is not supported.");
			DataTable table = new DataTable("Constraint_Column_Usage");
			foreach (string column in new[] { "TABLE_NAME", "COLUMN_NAME", "CONSTRAINT_NAME" })
				table.Columns.Add(column, typeof(string));
			return table;
		}

		// Jet's schema collections (the list server's "Tables"), read from the SQLite file; a table's type in Jet's words
		// ("TABLE", "SYSTEM TABLE").
		public override DataTable GetSchema(string collectionName)
		{
			DataTable table = Inner.GetSchema(collectionName);
			if (table.Columns.Contains("TABLE_TYPE"))
				foreach (DataRow row in table.Rows)
					row["TABLE_TYPE"] = Convert.ToString(row["TABLE_TYPE"]).ToUpperInvariant().Replace('_', ' ');
			return table;
		}

		public new OleDbCommand CreateCommand()
		{
			return new OleDbCommand(null, this);
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}
	}
}
