using System;
using System.Collections;
using System.Data;

namespace ML.Remoting
{
	/// <summary>
	/// Settings of the remoting host, read from RSettings.xml: the application name (table Remoting)
	/// and the components to publish (table Component).
	/// </summary>
	public class RemotingSettings : DataSet
	{
		RemotingDataTable tableRemoting;
		ComponentDataTable tableComponent;

		public RemotingSettings()
		{
			DataSetName = "RemotingSettings";
			tableRemoting = new RemotingDataTable();
			tableComponent = new ComponentDataTable();
			Tables.Add(tableRemoting);
			Tables.Add(tableComponent);
		}

		public RemotingDataTable Remoting
		{
			get { return tableRemoting; }
		}

		public ComponentDataTable Component
		{
			get { return tableComponent; }
		}

		public class RemotingDataTable : DataTable, IEnumerable
		{
			public RemotingDataTable()
				: base("Remoting")
			{
				Columns.Add("ApplicationName", typeof(string));
			}

			public RemotingRow this[int index]
			{
				get { return (RemotingRow)Rows[index]; }
			}

			public IEnumerator GetEnumerator()
			{
				return Rows.GetEnumerator();
			}

			protected override Type GetRowType()
			{
				return typeof(RemotingRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new RemotingRow(builder);
			}
		}

		public class RemotingRow : DataRow
		{
			internal RemotingRow(DataRowBuilder rb)
				: base(rb)
			{
			}

			public string ApplicationName
			{
				get { return (string)this["ApplicationName"]; }
			}
		}

		public class ComponentDataTable : DataTable, IEnumerable
		{
			public ComponentDataTable()
				: base("Component")
			{
				Columns.Add("Enabled", typeof(bool));
				Columns.Add("GCName", typeof(string));
				Columns.Add("Path", typeof(string));
				Columns.Add("RemotableObject", typeof(string));
				Columns.Add("URI", typeof(string));
			}

			public ComponentRow this[int index]
			{
				get { return (ComponentRow)Rows[index]; }
			}

			public IEnumerator GetEnumerator()
			{
				return Rows.GetEnumerator();
			}

			protected override Type GetRowType()
			{
				return typeof(ComponentRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ComponentRow(builder);
			}
		}

		public class ComponentRow : DataRow
		{
			internal ComponentRow(DataRowBuilder rb)
				: base(rb)
			{
			}

			public bool Enabled
			{
				get { return (bool)this["Enabled"]; }
			}

			public string GCName
			{
				get { return (string)this["GCName"]; }
			}

			public string Path
			{
				get { return (string)this["Path"]; }
			}

			public string RemotableObject
			{
				get { return (string)this["RemotableObject"]; }
			}

			public string URI
			{
				get { return (string)this["URI"]; }
			}

			public bool IsGCNameNull()
			{
				return IsNull("GCName");
			}
		}
	}
}
