// Stands in for System.Data.SqlServerCe.SqlCeParameter and SqlCeParameterCollection (SQL Server
// Compact, not served here). Really does: holds a name and a value; SQL CE binds the "?" markers by
// position, so SqlCeCommand binds the values in the order they were added.
using System;
using System.Collections.Generic;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeParameter
	{
		public SqlCeParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		public string ParameterName { get; set; }

		public object Value { get; set; }
	}

	public sealed class SqlCeParameterCollection
	{
		private readonly List<SqlCeParameter> items = new List<SqlCeParameter>();

		public int Count
		{
			get { return items.Count; }
		}

		public SqlCeParameter this[int index]
		{
			get { return items[index]; }
		}

		public SqlCeParameter Add(SqlCeParameter value)
		{
			items.Add(value);
			return value;
		}

		public SqlCeParameter Add(string parameterName, object value)
		{
			return Add(new SqlCeParameter(parameterName, value));
		}

		public void Clear()
		{
			items.Clear();
		}

		internal IEnumerable<SqlCeParameter> Items
		{
			get { return items; }
		}
	}
}
