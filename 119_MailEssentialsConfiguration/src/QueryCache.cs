/*
 * Keeps a detached copy of a command together with its column metadata, so that it can be reissued
 * on any connection. The stored clone has no connection, and GetCommand returns a fresh clone
 * bound to the given connection, leaving the template unchanged.
 */
using System.Data.OleDb;

namespace MailEssentials.Configuration
{
    public class QueryCache
    {
        public QueryCache(ColumnMetadata columnInfo, OleDbCommand command)
        {
            Command = command.Clone();
            Command.Connection = null;

            ColumnInfo = columnInfo;
        }

        public ColumnMetadata ColumnInfo
        {
            get;
            private set;
        }

        public OleDbCommand Command
        {
            get;
            private set;
        }

        public OleDbCommand GetCommand(OleDbConnection connection)
        {
            OleDbCommand command = Command.Clone();
            command.Connection = connection;

            return command;
        }
    }
}
