// Stands in for System.Data.OleDb.OleDbParameter and OleDbParameterCollection (Mono does not implement OleDb).
// Really does: holds a parameter's name, type and value; Jet binds by position, so OleDbCommand binds the values in
// the order they were added. The type is System.Data.OleDb.OleDbType, an enum that Mono has.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace Microsoft.Jet.OLEDB
{
	public sealed class OleDbParameter : DbParameter
	{
		public OleDbParameter()
		{
		}

		public OleDbParameter(string name, object value)
		{
			ParameterName = name;
			Value = value;
		}

		public OleDbParameter(string name, OleDbType dataType)
		{
			ParameterName = name;
			OleDbType = dataType;
		}

		public OleDbParameter(string name, OleDbType dataType, int size)
			: this(name, dataType)
		{
			Size = size;
		}

		public OleDbParameter(string name, OleDbType dataType, int size, string srcColumn)
			: this(name, dataType, size)
		{
			SourceColumn = srcColumn;
		}

		public OleDbType OleDbType { get; set; } = OleDbType.VarWChar;

		public override DbType DbType { get; set; } = DbType.String;

		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

		public override bool IsNullable { get; set; }

		public override string ParameterName { get; set; }

		public override int Size { get; set; }

		public override string SourceColumn { get; set; }

		public override bool SourceColumnNullMapping { get; set; }

		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

		public override object Value { get; set; }

		public OleDbParameter Clone()
		{
			return (OleDbParameter)MemberwiseClone();
		}

		public override void ResetDbType()
		{
			DbType = DbType.String;
		}
	}

	public sealed class OleDbParameterCollection : DbParameterCollection
	{
		private readonly List<OleDbParameter> items = new List<OleDbParameter>();

		public override int Count
		{
			get { return items.Count; }
		}

		public override object SyncRoot
		{
			get { return ((ICollection)items).SyncRoot; }
		}

		public new OleDbParameter this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; }
		}

		public new OleDbParameter this[string parameterName]
		{
			get { return items[IndexOf(parameterName)]; }
			set { items[IndexOf(parameterName)] = value; }
		}

		public OleDbParameter Add(OleDbParameter value)
		{
			items.Add(value);
			return value;
		}

		public override int Add(object value)
		{
			Add((OleDbParameter)value);
			return items.Count - 1;
		}

		public OleDbParameter Add(string parameterName, OleDbType oleDbType)
		{
			return Add(new OleDbParameter(parameterName, oleDbType));
		}

		public OleDbParameter Add(string parameterName, OleDbType oleDbType, int size)
		{
			return Add(new OleDbParameter(parameterName, oleDbType, size));
		}

		public OleDbParameter Add(string parameterName, OleDbType oleDbType, int size, string sourceColumn)
		{
			return Add(new OleDbParameter(parameterName, oleDbType, size, sourceColumn));
		}

		public OleDbParameter AddWithValue(string parameterName, object value)
		{
			return Add(new OleDbParameter(parameterName, value));
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values)
				Add(value);
		}

		public override void Clear()
		{
			items.Clear();
		}

		public override bool Contains(object value)
		{
			return items.Contains((OleDbParameter)value);
		}

		public override bool Contains(string value)
		{
			return IndexOf(value) >= 0;
		}

		public override void CopyTo(Array array, int index)
		{
			((ICollection)items).CopyTo(array, index);
		}

		public override IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public override int IndexOf(object value)
		{
			return items.IndexOf((OleDbParameter)value);
		}

		public override int IndexOf(string parameterName)
		{
			return items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
		}

		public override void Insert(int index, object value)
		{
			items.Insert(index, (OleDbParameter)value);
		}

		public override void Remove(object value)
		{
			items.Remove((OleDbParameter)value);
		}

		public override void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		public override void RemoveAt(string parameterName)
		{
			items.RemoveAt(IndexOf(parameterName));
		}

		protected override DbParameter GetParameter(int index)
		{
			return items[index];
		}

		protected override DbParameter GetParameter(string parameterName)
		{
			return this[parameterName];
		}

		protected override void SetParameter(int index, DbParameter value)
		{
			items[index] = (OleDbParameter)value;
		}

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			this[parameterName] = (OleDbParameter)value;
		}
	}
}
