using System;
using System.Data;

namespace MEC.Cassini.Common
{
	/// <summary>
	/// Typed DataSet of the Cassini settings file CSettings.xml: one row in table Cassini with the
	/// server's port (-1 while it is not running), virtual directory, site root, home page and
	/// whether a first request is made after start.
	/// </summary>
	[Serializable]
	public class CassiniSettings : DataSet
	{
		private readonly CassiniDataTable tableCassini;

		public CassiniSettings()
		{
			DataSetName = "CassiniSettings";
			tableCassini = new CassiniDataTable();
			Tables.Add(tableCassini);
		}

		public CassiniDataTable Cassini
		{
			get { return tableCassini; }
		}

		public class CassiniDataTable : DataTable
		{
			public CassiniDataTable() : base("Cassini")
			{
				Columns.Add("port", typeof(int));
				Columns.Add("vdir", typeof(string));
				Columns.Add("root", typeof(string));
				Columns.Add("home", typeof(string));
				Columns.Add("optimize", typeof(bool));
			}

			public CassiniRow this[int index]
			{
				get { return (CassiniRow)Rows[index]; }
			}

			protected override Type GetRowType()
			{
				return typeof(CassiniRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new CassiniRow(builder);
			}
		}

		public class CassiniRow : DataRow
		{
			internal CassiniRow(DataRowBuilder rb) : base(rb) { }

			public int port
			{
				get { return (int)this["port"]; }
				set { this["port"] = value; }
			}

			public string vdir
			{
				get { return (string)this["vdir"]; }
				set { this["vdir"] = value; }
			}

			public string root
			{
				get { return (string)this["root"]; }
				set { this["root"] = value; }
			}

			public string home
			{
				get { return (string)this["home"]; }
				set { this["home"] = value; }
			}

			public bool optimize
			{
				get { return (bool)this["optimize"]; }
				set { this["optimize"] = value; }
			}
		}
	}
}
