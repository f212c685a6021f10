/*
 * Builds an IConfiguration from three open OLE DB connections, either supplied by the caller or
 * opened from .mdb files under an install directory. The path-based overload picks the provider by
 * process bitness, opens each file in turn, and passes the connections to the other overload,
 * which wraps them in the configuration object. On success the returned configuration holds all
 * three connections.
 */
using System;
using System.Data.OleDb;
using System.IO;

namespace MailEssentials.Configuration
{
    public class ConfigurationFactory
    {
        public static IConfiguration Open(OleDbConnection antispamConfigurationDb,
            OleDbConnection malwareConfigurationDb, OleDbConnection reportingConfigurationDb)
        {
            return new MailEssentialsConfiguration(
                antispamConfigurationDb, malwareConfigurationDb, reportingConfigurationDb);
        }

        public static IConfiguration Open(string mailEssentialsInstallDirectory)
        {
            OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();

            // The Jet 4.0 provider is available only to 32-bit processes, so 64-bit processes use
            // the ACE 12.0 provider.
            if (Environment.Is64BitProcess)
            {
                builder.Provider = "Microsoft.ACE.OLEDB.12.0";
            }
            else
            {
                builder.Provider = "microsoft.jet.oledb.4.0";
            }

            OleDbConnection malwareConfigurationDb = null;
            OleDbConnection antispamConfigurationDb = null;
            OleDbConnection dleDb = null;
            try
            {
                // One builder is reused and only DataSource changes between the three files, so
                // all three connections share the same provider.
                builder.DataSource = Path.Combine(mailEssentialsInstallDirectory, @"EmailSecurity\Data\avapicfg.mdb");
                malwareConfigurationDb = new OleDbConnection(builder.ToString());
                malwareConfigurationDb.Open();

                builder.DataSource = Path.Combine(mailEssentialsInstallDirectory, @"Antispam\config.mdb");
                antispamConfigurationDb = new OleDbConnection(builder.ToString());
                antispamConfigurationDb.Open();

                builder.DataSource = Path.Combine(mailEssentialsInstallDirectory, @"config.mdb");
                dleDb = new OleDbConnection(builder.ToString());
                dleDb.Open();
            }
            catch
            {
                // If any open fails, the connections already created are disposed before the
                // exception is rethrown, so none of a partial set stays open. A connection whose
                // Open threw is disposed as well, since it was assigned before Open was called.
                if (dleDb != null) dleDb.Dispose();
                if (antispamConfigurationDb != null) antispamConfigurationDb.Dispose();
                if (malwareConfigurationDb != null) malwareConfigurationDb.Dispose();
                throw;
            }
            
            return Open(antispamConfigurationDb, malwareConfigurationDb, dleDb);
        }
    }
}
