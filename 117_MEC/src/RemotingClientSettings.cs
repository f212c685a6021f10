using System;
using System.Collections;
using System.Data;

namespace MEC
{
	/// <summary>
	/// The remoting client settings (rclientsettings.xml): for each remotable type the assembly
	/// that holds it and the URL it is published at (table Component).
	/// </summary>
	public class RemotingClientSettings : DataSet
	{
		ComponentDataTable tableComponent;

		public RemotingClientSettings()
		{
			DataSetName = "RemotingClientSettings";
			tableComponent = new ComponentDataTable();
			Tables.Add(tableComponent);
		}

		public ComponentDataTable Component
		{
			get { return tableComponent; }
		}

		public class ComponentDataTable : DataTable, IEnumerable
		{
			public ComponentDataTable()
				: base("Component")
			{
				Columns.Add("RemotableObject", typeof(string));
				Columns.Add("Assembly", typeof(string));
				Columns.Add("URL", typeof(string));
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

			public string RemotableObject
			{
				get { return (string)this["RemotableObject"]; }
			}

			public string Assembly
			{
				get { return (string)this["Assembly"]; }
			}

			public string URL
			{
				get { return (string)this["URL"]; }
			}
		}
	}
}
