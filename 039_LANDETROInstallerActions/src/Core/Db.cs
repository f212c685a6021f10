/*
 * Static helpers for custom actions that open the Jet (.mdb) configuration databases or obtain an
 * IConfiguration from session properties. Each connection helper returns an already open
 * OleDbConnection that the caller must dispose. Exceptions from Open propagate to the caller.
 * OpenProductMigrationConfiguration chooses between a migration configuration built over raw
 * connections and the regular one from ConfigurationFactory.
 */
using System;
using System.IO;
using System.Data.OleDb;
using Microsoft.Deployment.WindowsInstaller;

using MailEssentials.Configuration;
using MailEssentials.Logger;

namespace LANDETRO.Installer.Actions.Core
{
	// connects to the database and get values from the database
	public class Db
	{
		internal static OleDbConnection OpenEmailSecurityConfigurationDb(Session session)
		{
			var emailSecurityPath = session["MSECINSTALLDIR"];
			return OpenEmailSecurityConfigurationDb(emailSecurityPath);
		}

		/// <summary>
		/// Checks only that Data\avapicfg.mdb exists under MSECINSTALLDIR; it does not open the
		/// file.
		/// </summary>
		internal static bool EmailSecurityConfigurationDbExists(Session session)
		{
			var emailSecurityPath = session["MSECINSTALLDIR"];
			var path = Path.Combine(emailSecurityPath, @"Data\avapicfg.mdb");
			return File.Exists(path);
		}

		internal static OleDbConnection OpenDatabaseConnection(string path)
		{
			var builder = new OleDbConnectionStringBuilder
			              	{
			              		Provider = "microsoft.jet.oledb.4.0",
			              		DataSource = path
			              	};

			var connection = new OleDbConnection(builder.ToString());
			connection.Open();
			return connection;
		}

		internal static OleDbConnection OpenEmailSecurityConfigurationDb(string emailSecurityPath)
		{
			var builder = new OleDbConnectionStringBuilder
			              	{
			              		Provider = "microsoft.jet.oledb.4.0",
			              		DataSource = Path.Combine(emailSecurityPath, @"Data\avapicfg.mdb")
			              	};

			var connection = new OleDbConnection(builder.ToString());
			connection.Open();
			return connection;
		}

		internal static OleDbConnection OpenAntispamConfigurationDb(string antispamPath)
		{
			var builder = new OleDbConnectionStringBuilder
			              	{
			              		Provider = "microsoft.jet.oledb.4.0",
			              		DataSource = Path.Combine(antispamPath, "config.mdb") //Config.mdb is same both for singleserver and edge versions
			              	};

			var connection = new OleDbConnection(builder.ToString());
			connection.Open();
			return connection;
		}

		/// <summary>
		/// Product migration wins over upgrade when both properties are "1". When neither is "1"
		/// the result is null, and callers must handle that.
		/// </summary>
		internal static IConfiguration OpenProductMigrationConfiguration(Session session)
		{
			if ("1".Equals(session["DO_PRODUCTMIGRATION"]))
			{
				string emConfigDbPath = session["MES_CONFIGDBPATH"];
				string emAvapiConfigDbPath = session["MSC_AVAPICFGDBPATH"];
				var builder = new OleDbConnectionStringBuilder { Provider = "microsoft.jet.oledb.4.0" };

				OleDbConnection emConfig = null;
				OleDbConnection emAvapiConfig = null;
				// Each database is opened only if its path is set and the file exists, so either
				// connection may be null. ProductMigrationConfiguration then owns and disposes
				// both.
				if (!string.IsNullOrEmpty(emConfigDbPath) && File.Exists(emConfigDbPath))
				{
					// The builder is reused. The first connection string was already captured by
					// ToString, so changing DataSource for the second connection does not alter
					// it.
					builder.DataSource = emConfigDbPath;
					emConfig = new OleDbConnection(builder.ToString());
					emConfig.Open();
				}

				if (!string.IsNullOrEmpty(emAvapiConfigDbPath) && File.Exists(emAvapiConfigDbPath))
				{
					builder.DataSource = emAvapiConfigDbPath;
					emAvapiConfig = new OleDbConnection(builder.ToString());
					emAvapiConfig.Open();
				}

				// The MES_CONFIGDBPATH connection fills the antispam slot, and the
				// MSC_AVAPICFGDBPATH connection fills the email-security slot.
				return new ProductMigrationConfiguration(session, emConfig, emAvapiConfig);
			}
			
			if ("1".Equals(session["ISUPGRADE"]))
			{
				// Upgrade
				string installPath = session["CSINSTALLDIR"];

				// Registered before ConfigurationFactory.Open so that loggers it requests go to
				// the installer log.
				Func<string, ILogger> factory = category => new SetupLogger(session, category);
				LogManager.RegisterLoggerFactory(factory);
				return ConfigurationFactory.Open(installPath);
			}
			
			return null;			
		}

		/// <summary>
		/// Open the configuration, uses the MEC.InstallRoot property to get the install root
		/// </summary>
		/// <param name="session">Msi session to get resolve properties/logger from</param>
		public static IConfiguration OpenConfiguration(Session session)
		{
			var installPath = session["MEC.InstallRoot"];
			if (string.IsNullOrEmpty(installPath))
			{
				return null;
			}

			return OpenConfiguration(session, installPath);
		}

		public static IConfiguration OpenConfiguration(Session session, string installPath)
		{
			//Necessary to load from actions that don't know how to create their loggers
			Func<string, ILogger> factory = category => new SetupLogger(session, category);
			LogManager.RegisterLoggerFactory(factory);
			
			return ConfigurationFactory.Open(installPath);
		}
	}
}
