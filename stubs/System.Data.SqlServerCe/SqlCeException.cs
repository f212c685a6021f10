// Stands in for System.Data.SqlServerCe.SqlCeException (SQL Server Compact, not served here).
// Really does: carries SQL CE's HResult and NativeError for a SQLite error, so callers that look
// for a duplicate key (HResult 0x80040E2F, NativeError 25016) see one on a UNIQUE violation.
using System;
using System.Runtime.Serialization;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	[Serializable]
	public class SqlCeException : Exception
	{
		private readonly int nativeError;

		public SqlCeException(string message, int hresult, int nativeError)
			: this(message, hresult, nativeError, null)
		{
		}

		public SqlCeException(string message, int hresult, int nativeError, Exception inner)
			: base(message, inner)
		{
			HResult = hresult;
			this.nativeError = nativeError;
		}

		protected SqlCeException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			nativeError = info.GetInt32("NativeError");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("NativeError", nativeError);
		}

		public int NativeError
		{
			get { return nativeError; }
		}

		internal static SqlCeException From(SqliteException ex)
		{
			string msg = ex.Message ?? "";
			if (msg.IndexOf("UNIQUE", StringComparison.OrdinalIgnoreCase) >= 0 || msg.IndexOf("not unique", StringComparison.OrdinalIgnoreCase) >= 0)
				return new SqlCeException("A duplicate value cannot be inserted into a unique index. " + msg, -2147217873, 25016, ex);
			if (msg.IndexOf("NULL", StringComparison.Ordinal) >= 0 && msg.IndexOf("constraint", StringComparison.OrdinalIgnoreCase) >= 0)
				return new SqlCeException("The column cannot contain null values. " + msg, -2147217873, 25005, ex);
			return new SqlCeException(msg, -2147467259, 25000 + (int)ex.ErrorCode, ex);
		}
	}
}
