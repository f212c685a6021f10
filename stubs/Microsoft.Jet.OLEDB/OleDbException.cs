// Stands in for System.Data.OleDb.OleDbException (Mono does not implement OleDb). Really does: carries the message
// of the SQLite error (or of the missing database file) that a Jet call met, with Jet's general error code.
using System;
using System.Data.Common;
using System.Runtime.Serialization;
using Mono.Data.Sqlite;

namespace Microsoft.Jet.OLEDB
{
	[Serializable]
	public sealed class OleDbException : DbException
	{
		internal OleDbException(string message, Exception inner)
			: base(message, inner)
		{
			HResult = unchecked((int)0x80004005);
		}

		private OleDbException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		internal static OleDbException From(SqliteException ex)
		{
			return new OleDbException(ex.Message, ex);
		}
	}
}
