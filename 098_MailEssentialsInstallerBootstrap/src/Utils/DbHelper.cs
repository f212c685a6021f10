/*
 * Opens an OleDb connection to a database file through the Jet 4.0 provider and returns it already
 * open; the caller owns the connection and must dispose it.
 */
using System.Data.OleDb;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils
{
    public static class DbHelper
    {
        internal static OleDbConnection OpenDatabaseConnection(string path)
        {
            var connBuilder = new OleDbConnectionStringBuilder
            {
                Provider = "microsoft.jet.oledb.4.0",
                DataSource = path
            };

            var conn = new OleDbConnection(connBuilder.ToString());
            conn.Open();

            return conn;
        }
    }
}
