/*
 * The reporting database: Firebird (a database file, embedded engine) or SQL Server (a connection string).
 * The schema is the one the reports, the search and the migration tool read: meces_processed (one row per
 * message), meces_users (e-mail addresses, local or not), meces_emailusers (sender type 2 / recipient type 1
 * of each message), meces_spam and meces_malware (threats, reasons in meces_blockreasons) and
 * landetro_dle_db_version; beside them aldafen_servers (id, name of each server whose entries were written), which
 * the report generator lists for its server filter. Firebird names are quoted lower case, as the search queries them.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using FirebirdSql.Data.FirebirdClient;

namespace MailEssentials.Reporting
{
	public interface IReportingDataAccessLayerFactory
	{
		/// <summary>Creates the database (Firebird) and the tables it lacks.</summary>
		void InitializeBackend();

		/// <summary>An open connection to the reporting database.</summary>
		DbConnection OpenConnection();

		/// <summary>A table or column name quoted for the database.</summary>
		string Quote(string name);
	}

	public abstract class ReportingDataAccessLayerFactory : IReportingDataAccessLayerFactory
	{
		internal const int SchemaVersion = 1;

		internal static readonly string[] Tables =
		{
			"landetro_dle_db_version", "meces_blockreasons", "meces_emailusers", "meces_malware", "meces_processed", "meces_spam", "meces_users"
		};

		/// <summary>Not in Tables, against which the migration tool (033) checks an older database: laid by InitializeBackend alone.</summary>
		internal const string ServersTable = "aldafen_servers";

		public static IReportingDataAccessLayerFactory UsingFirebird(string databasePath)
		{
			if (string.IsNullOrEmpty(databasePath))
				throw new ArgumentNullException("databasePath");
			return new FirebirdFactory(databasePath);
		}

		public static IReportingDataAccessLayerFactory UsingMsSql(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
				throw new ArgumentNullException("connectionString");
			return new MsSqlFactory(connectionString);
		}

		public abstract DbConnection OpenConnection();

		public abstract string Quote(string name);

		protected abstract string[] TableDefinitions { get; }

		protected abstract string ServersDefinition { get; }

		protected abstract bool TableExists(DbConnection connection, string table);

		public virtual void InitializeBackend()
		{
			using (DbConnection connection = OpenConnection())
			{
				string[] definitions = TableDefinitions;
				for (int i = 0; i < Tables.Length; i++)
				{
					if (TableExists(connection, Tables[i]))
						continue;
					Execute(connection, string.Format(definitions[i], Quote(Tables[i])));
					if (Tables[i] == "landetro_dle_db_version")
						Execute(connection, string.Format("INSERT INTO {0} ({1}, {2}) VALUES ('reporting', {3})",
							Quote(Tables[i]), Quote("id"), Quote("version"), SchemaVersion));
				}
				if (!TableExists(connection, ServersTable))
					Execute(connection, string.Format(ServersDefinition, Quote(ServersTable)));
			}
		}

		/// <summary>Throws ReportingSchemaDoesNotMatchException unless every table of the schema is there.</summary>
		internal void CheckSchema()
		{
			using (DbConnection connection = OpenConnection())
			{
				foreach (string table in Tables)
				{
					if (!TableExists(connection, table))
						throw new ReportingSchemaDoesNotMatchException("Reporting table " + table + " is missing");
				}
			}
		}

		static void Execute(DbConnection connection, string sql)
		{
			using (DbCommand command = connection.CreateCommand())
			{
				command.CommandText = sql;
				command.ExecuteNonQuery();
			}
		}

		sealed class FirebirdFactory : ReportingDataAccessLayerFactory
		{
			readonly string _connectionString;
			readonly string _path;

			public FirebirdFactory(string path)
			{
				_path = path;
				_connectionString = new FbConnectionStringBuilder
				{
					Database = path,
					UserID = "SYSDBA",
					Password = "masterkey",
					ServerType = FbServerType.Embedded,
					Pooling = false,
					ApplicationName = "Reporting" // named, as QuarStoreFB's FbStore says why
				}.ToString();
			}

			public override void InitializeBackend()
			{
				if (!File.Exists(_path))
					FbConnection.CreateDatabase(_connectionString);
				base.InitializeBackend();
			}

			public override DbConnection OpenConnection()
			{
				FbConnection connection = new FbConnection(_connectionString);
				connection.Open();
				return connection;
			}

			public override string Quote(string name)
			{
				return "\"" + name + "\"";
			}

			protected override string[] TableDefinitions
			{
				get
				{
					return new[]
					{
						"CREATE TABLE {0} (\"id\" VARCHAR(255) NOT NULL, \"version\" INTEGER)",
						"CREATE TABLE {0} (\"id\" INTEGER NOT NULL PRIMARY KEY, \"blockreason\" VARCHAR(255) CHARACTER SET UTF8)",
						"CREATE TABLE {0} (\"emailid\" VARCHAR(50) NOT NULL, \"type\" INTEGER NOT NULL, \"userid\" INTEGER NOT NULL)",
						"CREATE TABLE {0} (\"blockreasonid\" INTEGER, \"pluginid\" INTEGER NOT NULL, \"topthreat\" BOOLEAN, \"uniqueguid\" VARCHAR(50) NOT NULL)",
						"CREATE TABLE {0} (\"datetime\" TIMESTAMP, \"direction\" INTEGER, \"messageid\" VARCHAR(255) CHARACTER SET UTF8, \"size\" INTEGER, \"subject\" VARCHAR(255) CHARACTER SET UTF8, \"uniqueguid\" VARCHAR(50) NOT NULL PRIMARY KEY)",
						"CREATE TABLE {0} (\"blockreasonid\" INTEGER, \"pluginid\" INTEGER NOT NULL, \"uniqueguid\" VARCHAR(50) NOT NULL)",
						"CREATE TABLE {0} (\"emailaddress\" VARCHAR(255) CHARACTER SET UTF8 NOT NULL, \"id\" INTEGER NOT NULL PRIMARY KEY, \"islocal\" BOOLEAN)"
					};
				}
			}

			protected override string ServersDefinition
			{
				get { return "CREATE TABLE {0} (\"id\" INTEGER NOT NULL PRIMARY KEY, \"servername\" VARCHAR(255) CHARACTER SET UTF8 NOT NULL)"; }
			}

			protected override bool TableExists(DbConnection connection, string table)
			{
				using (DbCommand command = connection.CreateCommand())
				{
					command.CommandText = "SELECT COUNT(*) FROM RDB$RELATIONS WHERE RDB$RELATION_NAME = @name";
					DbParameter parameter = command.CreateParameter();
					parameter.ParameterName = "@name";
					parameter.Value = table;
					command.Parameters.Add(parameter);
					return Convert.ToInt32(command.ExecuteScalar()) > 0;
				}
			}
		}

		sealed class MsSqlFactory : ReportingDataAccessLayerFactory
		{
			readonly string _connectionString;

			public MsSqlFactory(string connectionString)
			{
				_connectionString = connectionString;
			}

			public override DbConnection OpenConnection()
			{
				SqlConnection connection = new SqlConnection(_connectionString);
				connection.Open();
				return connection;
			}

			public override string Quote(string name)
			{
				return "[" + name + "]";
			}

			protected override string[] TableDefinitions
			{
				get
				{
					return new[]
					{
						"CREATE TABLE {0} ([id] nvarchar(255) NOT NULL, [version] int)",
						"CREATE TABLE {0} ([id] int NOT NULL PRIMARY KEY, [blockreason] nvarchar(255))",
						"CREATE TABLE {0} ([emailid] nvarchar(50) NOT NULL, [type] int NOT NULL, [userid] int NOT NULL)",
						"CREATE TABLE {0} ([blockreasonid] int, [pluginid] int NOT NULL, [topthreat] bit, [uniqueguid] nvarchar(50) NOT NULL)",
						"CREATE TABLE {0} ([datetime] datetime, [direction] int, [messageid] nvarchar(255), [size] int, [subject] nvarchar(255), [uniqueguid] nvarchar(50) NOT NULL PRIMARY KEY)",
						"CREATE TABLE {0} ([blockreasonid] int, [pluginid] int NOT NULL, [uniqueguid] nvarchar(50) NOT NULL)",
						"CREATE TABLE {0} ([emailaddress] nvarchar(255) NOT NULL, [id] int NOT NULL PRIMARY KEY, [islocal] bit)"
					};
				}
			}

			protected override string ServersDefinition
			{
				get { return "CREATE TABLE {0} ([id] int NOT NULL PRIMARY KEY, [servername] nvarchar(255) NOT NULL)"; }
			}

			protected override bool TableExists(DbConnection connection, string table)
			{
				using (DbCommand command = connection.CreateCommand())
				{
					command.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @name";
					DbParameter parameter = command.CreateParameter();
					parameter.ParameterName = "@name";
					parameter.Value = table;
					command.Parameters.Add(parameter);
					return Convert.ToInt32(command.ExecuteScalar()) > 0;
				}
			}
		}
	}
}
