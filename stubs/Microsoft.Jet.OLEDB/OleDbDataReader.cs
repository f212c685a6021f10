// Stands in for System.Data.OleDb.OleDbDataReader with the Jet provider (Mono does not implement OleDb). Really
// does: reads the rows of a SQLite query. Jet has no 64-bit integers (its Long, counters and counts are 32-bit), so
// an integer that SQLite gives as Int64 is handed on as Int32 when it fits.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Microsoft.Jet.OLEDB
{
	public sealed class OleDbDataReader : DbDataReader
	{
		private readonly SqliteCommand command;
		private readonly SqliteDataReader reader;

		internal OleDbDataReader(SqliteCommand command, SqliteDataReader reader)
		{
			this.command = command;
			this.reader = reader;
		}

		internal static object AsJet(object value)
		{
			if (value is long)
			{
				long l = (long)value;
				if (l >= int.MinValue && l <= int.MaxValue)
					return (int)l;
			}
			return value;
		}

		public override object this[int ordinal]
		{
			get { return GetValue(ordinal); }
		}

		public override object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}

		public override int Depth
		{
			get { return reader.Depth; }
		}

		public override int FieldCount
		{
			get { return reader.FieldCount; }
		}

		public override bool HasRows
		{
			get { return reader.HasRows; }
		}

		public override bool IsClosed
		{
			get { return reader.IsClosed; }
		}

		public override int RecordsAffected
		{
			get { return reader.RecordsAffected; }
		}

		public override bool Read()
		{
			try
			{
				return reader.Read();
			}
			catch (SqliteException ex)
			{
				throw OleDbException.From(ex);
			}
		}

		public override bool NextResult()
		{
			return reader.NextResult();
		}

		public override void Close()
		{
			reader.Close();
			command.Dispose();
		}

		public override string GetName(int ordinal)
		{
			return reader.GetName(ordinal);
		}

		public override int GetOrdinal(string name)
		{
			return reader.GetOrdinal(name);
		}

		public override string GetDataTypeName(int ordinal)
		{
			return reader.GetDataTypeName(ordinal);
		}

		public override Type GetFieldType(int ordinal)
		{
			Type type = reader.GetFieldType(ordinal);
			return type == typeof(long) ? typeof(int) : type;
		}

		public override DataTable GetSchemaTable()
		{
			DataTable table = reader.GetSchemaTable();
			foreach (DataRow row in table.Rows)
			{
				if ((row["DataType"] as Type) == typeof(long))
					row["DataType"] = typeof(int);
			}
			return table;
		}

		public override object GetValue(int ordinal)
		{
			return AsJet(reader.GetValue(ordinal));
		}

		public override int GetValues(object[] values)
		{
			int n = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < n; i++)
				values[i] = GetValue(i);
			return n;
		}

		public override bool IsDBNull(int ordinal)
		{
			return reader.IsDBNull(ordinal);
		}

		public override bool GetBoolean(int ordinal)
		{
			return Convert.ToBoolean(GetValue(ordinal));
		}

		public override byte GetByte(int ordinal)
		{
			return Convert.ToByte(GetValue(ordinal));
		}

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			return reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override char GetChar(int ordinal)
		{
			return reader.GetChar(ordinal);
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			return reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override DateTime GetDateTime(int ordinal)
		{
			return reader.GetDateTime(ordinal);
		}

		public override decimal GetDecimal(int ordinal)
		{
			return Convert.ToDecimal(GetValue(ordinal));
		}

		public override double GetDouble(int ordinal)
		{
			return Convert.ToDouble(GetValue(ordinal));
		}

		public override float GetFloat(int ordinal)
		{
			return Convert.ToSingle(GetValue(ordinal));
		}

		public override Guid GetGuid(int ordinal)
		{
			return reader.GetGuid(ordinal);
		}

		public override short GetInt16(int ordinal)
		{
			return Convert.ToInt16(GetValue(ordinal));
		}

		public override int GetInt32(int ordinal)
		{
			return Convert.ToInt32(GetValue(ordinal));
		}

		public override long GetInt64(int ordinal)
		{
			return Convert.ToInt64(GetValue(ordinal));
		}

		public override string GetString(int ordinal)
		{
			return reader.GetString(ordinal);
		}

		public override IEnumerator GetEnumerator()
		{
			return new DbEnumerator(this);
		}
	}
}
