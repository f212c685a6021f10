// Stands in for System.Data.OleDb.OleDbConnectionStringBuilder (Mono does not implement OleDb). Really does: keeps
// the keywords of an OLE DB connection string; Provider and Data Source are the ones the callers set and read.
using System;
using System.Data.Common;

namespace Microsoft.Jet.OLEDB
{
	public sealed class OleDbConnectionStringBuilder : DbConnectionStringBuilder
	{
		public OleDbConnectionStringBuilder()
		{
		}

		public OleDbConnectionStringBuilder(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string Provider
		{
			get { return Get("Provider"); }
			set { this["Provider"] = value; }
		}

		public string DataSource
		{
			get { return Get("Data Source"); }
			set { this["Data Source"] = value; }
		}

		private string Get(string keyword)
		{
			object value;
			return TryGetValue(keyword, out value) ? Convert.ToString(value) : "";
		}
	}
}
