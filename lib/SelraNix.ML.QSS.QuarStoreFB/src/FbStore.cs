/*
 * The quarantine store QuarStoreFB on disk, as the store server lays it out (app settings ProductPath,
 * QuarStorePath, default <ProductPath>/QuarStoreFB): metadata/QSSMETADATA.FDB (items), filters/QSSFILTERS.FDB
 * (saved filters), rawdata/<{ITEMID}>.eml (raw data). The Firebird databases are opened embedded and created
 * with their tables on first use. Rows come back as Hashtables keyed by lower-case column name, without nulls.
 * Firebird names are at most 31 characters: a longer column name is cut to 31 in the database.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;

namespace SelraNix.ML.QSS.DAL.FB
{
	internal static class FbStore
	{
		/// <summary>The one item column whose name is longer than Firebird allows.</summary>
		private const string SentRepresentingEmail = "itemsentrepresentingemailaddress";

		public static string QuarStorePath
		{
			get
			{
				string productPath = ConfigurationManager.AppSettings["ProductPath"] ?? AppDomain.CurrentDomain.BaseDirectory;
				string path = ConfigurationManager.AppSettings["QuarStorePath"] ?? Path.Combine(productPath, "QuarStoreFB");
				return Path.GetFullPath(path);
			}
		}

		/// <summary>An item id as the store keeps it: {UPPER-CASE GUID}.</summary>
		public static string NormId(string itemId)
		{
			return "{" + itemId.Trim().Trim('{', '}').ToUpperInvariant() + "}";
		}

		public static string RawDataFile(string itemId)
		{
			return Path.Combine(QuarStorePath, "rawdata", NormId(itemId) + ".eml");
		}

		public static string ConnectionString(string folder, string file)
		{
			string dir = Path.Combine(QuarStorePath, folder);
			Directory.CreateDirectory(dir);
			return new FbConnectionStringBuilder
			{
				Database = Path.Combine(dir, file),
				UserID = "SYSDBA",
				Password = "masterkey",
				ServerType = FbServerType.Embedded,
				Charset = "UTF8",
				Pooling = false,
				// named: a connection without a name asks System.Web's hosting path once a part of the domain loaded System.Web
				// (WCF does), and under Mono that starts HttpRuntime, which puts the web configuration system in place of the
				// domain's own: its app settings then read blank
				ApplicationName = "QuarStoreFB"
			}.ToString();
		}

		/// <summary>Creates the database with its tables when the file does not exist yet.</summary>
		public static void EnsureDatabase(string connectionString, string[] ddl)
		{
			if (File.Exists(new FbConnectionStringBuilder(connectionString).Database))
				return;
			FbConnection.CreateDatabase(connectionString, 8192, true, false);
			using (FbConnection c = Open(connectionString))
				foreach (string statement in ddl)
					Execute(c, statement);
		}

		/// <summary>The column's name in the database.</summary>
		public static string DbName(string column)
		{
			return column.Length > 31 ? column.Substring(0, 31) : column;
		}

		/// <summary>Embedded Firebird here hangs in a detach that runs beside another thread's attach or detach (two
		/// quarantine actions adding items at once, a digest reading beside one): a connection is held by one thread at a time, until disposed.</summary>
		private static readonly object Gate = new object();

		public static FbConnection Open(string connectionString)
		{
			FbConnection c = new FbConnection(connectionString);
			Monitor.Enter(Gate);
			try { c.Open(); }
			catch { Monitor.Exit(Gate); throw; }
			c.Disposed += delegate { Monitor.Exit(Gate); };
			return c;
		}

		public static FbCommand Command(FbConnection c, string sql, params object[] nameValues)
		{
			FbCommand cmd = c.CreateCommand();
			cmd.CommandText = sql;
			for (int i = 0; i < nameValues.Length; i += 2)
				cmd.Parameters.AddWithValue((string)nameValues[i], DbValue(nameValues[i + 1]));
			return cmd;
		}

		public static int Execute(FbConnection c, string sql, params object[] nameValues)
		{
			using (FbCommand cmd = Command(c, sql, nameValues))
				return cmd.ExecuteNonQuery();
		}

		public static ArrayList Rows(FbConnection c, string sql, params object[] nameValues)
		{
			ArrayList rows = new ArrayList();
			using (FbCommand cmd = Command(c, sql, nameValues))
			using (FbDataReader r = cmd.ExecuteReader())
			{
				while (r.Read())
				{
					Hashtable row = new Hashtable();
					for (int i = 0; i < r.FieldCount; i++)
						if (!r.IsDBNull(i))
							row[r.GetName(i).ToLowerInvariant() == DbName(SentRepresentingEmail) ? SentRepresentingEmail : r.GetName(i).ToLowerInvariant()] = r.GetValue(i);
					rows.Add(row);
				}
			}
			return rows;
		}

		/// <summary>Inserts the record's values that have a column in the table (columns: lower-case names).</summary>
		public static void Insert(FbConnection c, string table, Hashtable record, ICollection columns)
		{
			ArrayList names = new ArrayList();
			ArrayList args = new ArrayList();
			foreach (string column in columns)
			{
				if (!record.ContainsKey(column) || record[column] == null)
					continue;
				names.Add(column);
				args.Add("@" + column);
				args.Add(record[column]);
			}
			string[] cols = (string[])names.ToArray(typeof(string));
			string sql = "INSERT INTO " + table + " (" + string.Join(", ", Array.ConvertAll(cols, DbName)) + ") VALUES (@" + string.Join(", @", cols) + ")";
			Execute(c, sql, args.ToArray());
		}

		private static object DbValue(object value)
		{
			if (value == null)
				return DBNull.Value;
			if (value is uint || value is ulong || value is ushort)
				return Convert.ToInt64(value);
			if (value is bool)
				return (bool)value ? 1 : 0;
			return value;
		}
	}
}
