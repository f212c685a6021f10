using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using MailEssentials.Logger;

namespace MailEssentials.ControlLists
{
	/// <summary>
	/// The control lists database: one SQL Server Compact file, ControlLists.sdf, in the product's
	/// Data folder, holding the global white and block lists, the auto-whitelist and the multi-node
	/// change log. Creating it (setup) also upgrades an existing file by adding the tables it lacks.
	/// </summary>
	public static class CHelper
	{
		internal const string DbFileName = "ControlLists.sdf";
		private const string cmCategory = "ControlLists";

		/// <summary>
		/// Creates ControlLists.sdf in the given folder when it is missing and adds every table of
		/// the schema that the file does not hold yet. Returns false when that failed.
		/// </summary>
		public static bool CreateControlListDB(string location, ILogger log)
		{
			string dbPath = GetDbPath(location);
			try
			{
				if (!Directory.Exists(location))
				{
					Directory.CreateDirectory(location);
				}

				string connectionString = GetConnectionString(dbPath);
				if (!File.Exists(dbPath))
				{
					log.Info("CreateControlListDB(): creating [{0}]", dbPath);
					using (SqlCeEngine engine = new SqlCeEngine(connectionString))
					{
						engine.CreateDatabase();
					}
				}

				using (SqlCeConnection conn = new SqlCeConnection(connectionString))
				{
					conn.Open();
					DataTable tables = new DataTable();
					new SqlCeDataAdapter("SELECT [TABLE_NAME] FROM INFORMATION_SCHEMA.Tables", conn).Fill(tables);
					List<string> existing = new List<string>();
					foreach (DataRow row in tables.Rows)
					{
						existing.Add(row[0].ToString().ToLowerInvariant());
					}

					foreach (string statement in ReadSchema())
					{
						// CREATE TABLE [Name] (...)
						int start = statement.IndexOf('[') + 1;
						string table = statement.Substring(start, statement.IndexOf(']') - start);
						if (existing.Contains(table.ToLowerInvariant()))
						{
							continue;
						}

						log.Info("CreateControlListDB(): adding table [{0}]", table);
						new SqlCeCommand(statement, conn).ExecuteNonQuery();
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				log.Error("CreateControlListDB(): failed for [{0}]: {1}", dbPath, ex);
				return false;
			}
		}

		internal static string GetDbPath(string dataDir)
		{
			return Path.Combine(dataDir, DbFileName);
		}

		internal static string GetConnectionString(string dbPath)
		{
			return "Data Source=" + dbPath + ";SSCE:Max Database Size=2048;";
		}

		/// <summary>
		/// The product's Data folder for callers that are given none: the Antispam folder of the
		/// suite (app setting SuitePath, else ProductPath, else the program's folder), as the
		/// configuration back end's MEProductFolder.
		/// </summary>
		internal static string GetDefaultDataFolder()
		{
			string suite = ConfigurationManager.AppSettings["SuitePath"]
				?? ConfigurationManager.AppSettings["ProductPath"]
				?? AppDomain.CurrentDomain.BaseDirectory;
			return Path.Combine(Path.Combine(suite, "Antispam"), "Data");
		}

		internal static ILoggerEx Log
		{
			get { return LogManager.GetLogger(cmCategory); }
		}

		private static IEnumerable<string> ReadSchema()
		{
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("MailEssentials.ControlLists.InitDB.txt"))
			using (StreamReader sr = new StreamReader(stream))
			{
				string line;
				List<string> lines = new List<string>();
				while ((line = sr.ReadLine()) != null)
				{
					if (line.Trim().Length > 0)
					{
						lines.Add(line);
					}
				}
				return lines;
			}
		}
	}

	/// <summary>
	/// Opens ControlLists.sdf of one Data folder for each call; every statement takes parameters.
	/// </summary>
	internal sealed class ControlListDB
	{
		private readonly string mConnectionString;

		public ControlListDB(string dataDir)
		{
			mConnectionString = CHelper.GetConnectionString(CHelper.GetDbPath(dataDir));
		}

		public DataTable GetData(string sql, params object[] args)
		{
			using (SqlCeConnection conn = new SqlCeConnection(mConnectionString))
			{
				conn.Open();
				DataTable dt = new DataTable();
				new SqlCeDataAdapter(CreateCommand(conn, null, sql, args)).Fill(dt);
				return dt;
			}
		}

		/// <summary>Runs the work in one transaction: all of it is kept or none.</summary>
		public T Run<T>(Func<Func<string, object[], int>, Func<string, object[], object>, T> work)
		{
			using (SqlCeConnection conn = new SqlCeConnection(mConnectionString))
			{
				conn.Open();
				using (SqlCeTransaction tx = conn.BeginTransaction())
				{
					T result = work((sql, args) => CreateCommand(conn, tx, sql, args).ExecuteNonQuery(),
					                (sql, args) => CreateCommand(conn, tx, sql, args).ExecuteScalar());
					tx.Commit();
					return result;
				}
			}
		}

		private static SqlCeCommand CreateCommand(SqlCeConnection conn, SqlCeTransaction tx, string sql, object[] args)
		{
			SqlCeCommand cmd = new SqlCeCommand(sql, conn);
			cmd.Transaction = tx;
			for (int i = 0; i < args.Length; i++)
			{
				cmd.Parameters.Add("p" + i, args[i]);
			}
			return cmd;
		}
	}
}
