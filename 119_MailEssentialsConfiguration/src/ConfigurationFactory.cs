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
            MailEssentialsConfiguration configuration = new MailEssentialsConfiguration(
                antispamConfigurationDb, malwareConfigurationDb, reportingConfigurationDb);
            return configuration;
        }

        public static IConfiguration Open(string mailEssentialsInstallDirectory)
        {
            OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();

            if (Environment.Is64BitProcess)
            {
                builder.Provider = "Microsoft.ACE.OLEDB.12.0";
            }
            else
            {
                builder.Provider = "microsoft.jet.oledb.4.0";
            }

            builder.DataSource = Path.Combine(mailEssentialsInstallDirectory, @"EmailSecurity\Data\avapicfg.mdb");
            OleDbConnection malwareConfigurationDb = new OleDbConnection(builder.ToString());
            malwareConfigurationDb.Open();

            builder.DataSource = Path.Combine(mailEssentialsInstallDirectory, @"Antispam\config.mdb");
            OleDbConnection antispamConfigurationDb = new OleDbConnection(builder.ToString());
            antispamConfigurationDb.Open();

            builder.DataSource = Path.Combine(mailEssentialsInstallDirectory, @"config.mdb");
            OleDbConnection dleDb = new OleDbConnection(builder.ToString());
            dleDb.Open();
            
            return Open(antispamConfigurationDb, malwareConfigurationDb, dleDb);
        }
    }
}
