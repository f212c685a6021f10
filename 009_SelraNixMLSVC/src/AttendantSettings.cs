using System;
using System.Data;

namespace SelraNix.ML.SVC
{
	/// <summary>
	/// Typed settings of the attendant service, read from ASettings.xml: one PlugIn row per
	/// plugin with its assembly path, startup type and whether it is loaded.
	/// </summary>
	[Serializable]
	public class AttendantSettings : DataSet
	{
		private readonly PlugInDataTable tablePlugIn;

		public AttendantSettings()
		{
			DataSetName = "AttendantSettings";
			tablePlugIn = new PlugInDataTable();
			Tables.Add(tablePlugIn);
		}

		public PlugInDataTable PlugIn
		{
			get { return tablePlugIn; }
		}

		public class PlugInDataTable : DataTable, System.Collections.IEnumerable
		{
			public PlugInDataTable() : base("PlugIn")
			{
				Columns.Add("Path", typeof(string));
				Columns.Add("StartupObject", typeof(string));
				Columns.Add("Enabled", typeof(bool));
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				return Rows.GetEnumerator();
			}

			protected override Type GetRowType()
			{
				return typeof(PlugInRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new PlugInRow(builder);
			}
		}

		public class PlugInRow : DataRow
		{
			internal PlugInRow(DataRowBuilder builder) : base(builder) { }

			public string Path
			{
				get { return (string)this["Path"]; }
			}

			public string StartupObject
			{
				get { return (string)this["StartupObject"]; }
			}

			public bool Enabled
			{
				get { return (bool)this["Enabled"]; }
			}
		}
	}
}
