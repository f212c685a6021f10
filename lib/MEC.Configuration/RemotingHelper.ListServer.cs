using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// List servers (newsletters and discussion lists): their definitions are kept in
	/// ListServers.xml of the settings folder, their subscribers in each list's own database (an
	/// Access file or a SQL Server database, one table).
	/// </summary>
	public partial class RemotingHelper
	{
		private const string ListServersFile = "ListServers.xml";
		private const string SubscriberColumns = "[id], [email], [firstname], [lastname], [company], [unsubscribed]";

		#region lists

		/// <summary>The lists, without their subscribers (those are read from each list's database).</summary>
		public List<ListServerObj> GetListServerList()
		{
			return LoadSettings<List<ListServerObj>>(ListServersFile) ?? new List<ListServerObj>();
		}

		/// <summary>The list with the id and its subscribers; null when there is none.</summary>
		public ListServerObj GetListServerInfo(string id)
		{
			ListServerObj list = GetListServerList().Find(l => l.Id == id);
			if (list != null)
				list.Subscribers = GetListServerSubscribers(list.DBSetting);
			return list;
		}

		/// <summary>
		/// Stores the list (a new one gets a new id) and brings its database to the given subscribers:
		/// subscribers with id "0" are added, known ones updated, the others removed. Returns the id.
		/// </summary>
		public string SetListServerInfo(ListServerObj listServerInfo, bool isNew)
		{
			if (listServerInfo == null)
				throw new ArgumentNullException("listServerInfo");
			lock (_stateLock)
			{
				List<ListServerObj> lists = GetListServerList();
				if (isNew || string.IsNullOrEmpty(listServerInfo.Id))
					listServerInfo.Id = Guid.NewGuid().ToString("B");
				int index = lists.FindIndex(l => l.Id == listServerInfo.Id);
				if (index < 0 && !isNew)
					throw new ArgumentException("No list server with id " + listServerInfo.Id);

				List<ListServerSubcriber> subscribers = listServerInfo.Subscribers;
				listServerInfo.Subscribers = new List<ListServerSubcriber>();
				if (index < 0)
					lists.Add(listServerInfo);
				else
					lists[index] = listServerInfo;
				SaveSettings(ListServersFile, lists);
				listServerInfo.Subscribers = subscribers;
			}
			if (listServerInfo.Subscribers != null && ListTable(listServerInfo.DBSetting) != string.Empty)
				SyncSubscribers(listServerInfo.DBSetting, listServerInfo.Subscribers);
			return listServerInfo.Id;
		}

		public void DeleteListServerInfo(string id)
		{
			lock (_stateLock)
			{
				List<ListServerObj> lists = GetListServerList();
				if (lists.RemoveAll(l => l.Id == id) > 0)
					SaveSettings(ListServersFile, lists);
			}
		}

		#endregion

		#region subscribers

		public List<ListServerSubcriber> GetListServerSubscribers(ListServerDBSettings settings)
		{
			return GetAllSubscribersFromDBSettings(settings);
		}

		public List<ListServerSubcriber> GetAllSubscribersFromDBSettings(ListServerDBSettings settings)
		{
			List<ListServerSubcriber> result = new List<ListServerSubcriber>();
			string table = ListTable(settings);
			if (table == string.Empty)
				return result;
			using (DbConnection conn = OpenListDb(settings))
			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = "SELECT " + SubscriberColumns + " FROM " + Quote(table);
				using (DbDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new ListServerSubcriber
						{
							Id = Convert.ToString(reader["id"]),
							Email = Convert.ToString(reader["email"]),
							FirstName = Convert.ToString(reader["firstname"]),
							LastName = Convert.ToString(reader["lastname"]),
							Company = Convert.ToString(reader["company"]),
							IsUnsubscribed = Convert.ToBoolean(reader["unsubscribed"])
						});
					}
				}
			}
			return result;
		}

		private void SyncSubscribers(ListServerDBSettings settings, List<ListServerSubcriber> wanted)
		{
			string table = Quote(ListTable(settings));
			List<ListServerSubcriber> stored = GetAllSubscribersFromDBSettings(settings);
			using (DbConnection conn = OpenListDb(settings))
			{
				foreach (ListServerSubcriber old in stored)
				{
					if (!wanted.Exists(s => s.Id == old.Id))
						Execute(conn, "DELETE FROM " + table + " WHERE [id]=?", Convert.ToInt32(old.Id));
				}
				foreach (ListServerSubcriber s in wanted)
				{
					if (s.Id == "0" || string.IsNullOrEmpty(s.Id))
						Execute(conn, "INSERT INTO " + table + " ([email], [firstname], [lastname], [company], [unsubscribed]) VALUES (?, ?, ?, ?, ?)",
							s.Email ?? string.Empty, s.FirstName ?? string.Empty, s.LastName ?? string.Empty, s.Company ?? string.Empty, s.IsUnsubscribed);
					else
						Execute(conn, "UPDATE " + table + " SET [email]=?, [firstname]=?, [lastname]=?, [company]=?, [unsubscribed]=? WHERE [id]=?",
							s.Email ?? string.Empty, s.FirstName ?? string.Empty, s.LastName ?? string.Empty, s.Company ?? string.Empty, s.IsUnsubscribed, Convert.ToInt32(s.Id));
				}
			}
		}

		#endregion

		#region databases

		public bool IsTestAccessDatabaseSuccessful(string path)
		{
			if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
				return false;
			try
			{
				using (OpenListDb(new ListServerDBSettings { Type = DBType.Access, Path = path }))
					return true;
			}
			catch (Exception ex)
			{
				Log.Info("IsTestAccessDatabaseSuccessful: {0}: {1}", path, ex.Message);
				return false;
			}
		}

		public bool IsTestSQLDatabaseSuccessful(string server, string database, string user, string password)
		{
			try
			{
				using (OpenListDb(new ListServerDBSettings { Type = DBType.SQL, Server = server, Database = database, User = user, Password = password }))
					return true;
			}
			catch (Exception ex)
			{
				Log.Info("IsTestSQLDatabaseSuccessful: {0}/{1}: {2}", server, database, ex.Message);
				return false;
			}
		}

		/// <summary>Whether the SQL Server answers with these credentials.</summary>
		public bool IsSQLServerExist(string server, string database, string user, string password)
		{
			return IsTestSQLDatabaseSuccessful(server, "master", user, password);
		}

		public List<string> LoadTablesInListServerDB(ListServerDBSettings dbSettings)
		{
			List<string> tables = new List<string>();
			using (DbConnection conn = OpenListDb(dbSettings))
			{
				if (dbSettings.Type == DBType.Access)
				{
					foreach (DataRow row in conn.GetSchema("Tables").Rows)
					{
						if (string.Equals(Convert.ToString(row["TABLE_TYPE"]), "TABLE", StringComparison.OrdinalIgnoreCase))
							tables.Add(Convert.ToString(row["TABLE_NAME"]));
					}
				}
				else
				{
					using (DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' ORDER BY TABLE_NAME";
						using (DbDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
								tables.Add(reader.GetString(0));
						}
					}
				}
			}
			return tables;
		}

		/// <summary>Creates the Access file (through ADOX) and the subscribers table in it.</summary>
		public bool CreateListServerAccessDatabase(ListServerObj listServer)
		{
			try
			{
				ListServerDBSettings db = listServer.DBSetting;
				if (!File.Exists(db.Path))
				{
					Type catalogType = Type.GetTypeFromProgID("ADOX.Catalog");
					if (catalogType == null)
						throw new NotSupportedException("ADOX.Catalog is not registered on this machine");
					object catalog = Activator.CreateInstance(catalogType);
					catalogType.InvokeMember("Create", BindingFlags.InvokeMethod, null, catalog,
						new object[] { "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + db.Path });
				}
				using (DbConnection conn = OpenListDb(db))
					Execute(conn, "CREATE TABLE " + Quote(db.JetTable) + " ([id] COUNTER PRIMARY KEY, [email] TEXT(255), [firstname] TEXT(255), [lastname] TEXT(255), [company] TEXT(255), [unsubscribed] BIT)");
				return true;
			}
			catch (Exception ex)
			{
				Log.Error("CreateListServerAccessDatabase: {0}", ex.Message);
				return false;
			}
		}

		/// <summary>Creates the SQL Server database when it is missing and the subscribers table in it.</summary>
		public bool CreateListServerSQLServerDatabase(ListServerObj listServer)
		{
			try
			{
				ListServerDBSettings db = listServer.DBSetting;
				ListServerDBSettings master = new ListServerDBSettings { Type = DBType.SQL, Server = db.Server, Database = "master", User = db.User, Password = db.Password };
				using (DbConnection conn = OpenListDb(master))
				{
					using (DbCommand cmd = conn.CreateCommand())
					{
						cmd.CommandText = "SELECT COUNT(*) FROM sys.databases WHERE name=@name";
						cmd.Parameters.Add(new SqlParameter("@name", db.Database));
						if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
							Execute(conn, "CREATE DATABASE " + Quote(db.Database));
					}
				}
				using (DbConnection conn = OpenListDb(db))
					Execute(conn, "CREATE TABLE " + Quote(db.SQLTable) + " ([id] INT IDENTITY(1,1) PRIMARY KEY, [email] NVARCHAR(255), [firstname] NVARCHAR(255), [lastname] NVARCHAR(255), [company] NVARCHAR(255), [unsubscribed] BIT)");
				return true;
			}
			catch (Exception ex)
			{
				Log.Error("CreateListServerSQLServerDatabase: {0}", ex.Message);
				return false;
			}
		}

		private static DbConnection OpenListDb(ListServerDBSettings settings)
		{
			DbConnection conn;
			if (settings.Type == DBType.Access)
			{
				OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
				builder.Provider = "Microsoft.Jet.OLEDB.4.0";
				builder.DataSource = settings.Path;
				conn = new OleDbConnection(builder.ToString());
			}
			else
			{
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
				builder.DataSource = settings.Server;
				builder.InitialCatalog = settings.Database;
				if (string.IsNullOrEmpty(settings.User))
				{
					builder.IntegratedSecurity = true;
				}
				else
				{
					builder.UserID = settings.User;
					builder.Password = settings.Password;
				}
				conn = new SqlConnection(builder.ToString());
			}
			conn.Open();
			return conn;
		}

		private static string ListTable(ListServerDBSettings settings)
		{
			if (settings == null)
				return string.Empty;
			return (settings.Type == DBType.Access ? settings.JetTable : settings.SQLTable) ?? string.Empty;
		}

		private static string Quote(string name)
		{
			return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
		}

		/// <summary>Runs a statement with positional parameters (? for Access, @p0.. for SQL Server).</summary>
		private static int Execute(DbConnection conn, string sql, params object[] values)
		{
			using (DbCommand cmd = conn.CreateCommand())
			{
				if (conn is SqlConnection)
				{
					int n = 0;
					int pos;
					while ((pos = sql.IndexOf('?')) >= 0)
						sql = sql.Substring(0, pos) + "@p" + (n++) + sql.Substring(pos + 1);
				}
				cmd.CommandText = sql;
				for (int i = 0; i < values.Length; i++)
				{
					DbParameter p = cmd.CreateParameter();
					p.ParameterName = conn is SqlConnection ? "@p" + i : "?";
					p.Value = values[i];
					cmd.Parameters.Add(p);
				}
				return cmd.ExecuteNonQuery();
			}
		}

		#endregion
	}
}
