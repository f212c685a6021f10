/*
 * Brings the reporting database schema up to date on upgrade. UpgradeReportingDbSchema decides
 * from OLDBUILD whether that is needed and, if so, schedules the deferred action with the install
 * root. The deferred action opens the product configuration, connects to the SQL Server reporting
 * database, and reads the schema version. When the version is 0 it rebuilds meces_spam. Failures
 * are logged, and the actions still return Success.
 */
namespace LANDETRO.Installer.Actions
{
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Data.SqlClient;
	using System.Text;

	using LANDETRO.Installer.Actions.Core;

	using FenvoDex;

	using Microsoft.Deployment.WindowsInstaller;

	using MailEssentials.Configuration;
	using MailEssentials.Configuration.Model;

	public class ReportingDatabase
	{
		/// <summary>
		/// The UpgradeReportingDB_3182012 method.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="dbType">The dbType.</param>
		private static void UpgradeReportingDB_3182012(DbConnection connection, ReportingBackendType dbType)
		{
			var commands = new List<StringBuilder>();

			var createStat = new StringBuilder();
			var copyStat = new StringBuilder();
			var dropStat = new StringBuilder();
			var finalCreateStat = new StringBuilder();
			var insertStat = new StringBuilder();
			var finalDropStat = new StringBuilder();

			if (dbType == ReportingBackendType.MircosoftSqlServerDb)
			{
				createStat.Append("CREATE TABLE [meces_spam2] (");
					createStat.Append("[uniqueguid] nvarChar(255) NOT NULL, ");
					createStat.Append("[pluginid] int, ");
					createStat.Append("[blockreasonid] int, ");
					createStat.Append("CONSTRAINT [PK_meces_spam2] PRIMARY KEY ([uniqueguid], [pluginid])");
					createStat.Append(")");

				copyStat.Append("INSERT INTO [meces_spam2] ([uniqueguid], [pluginid], [blockreasonid]) ");
					copyStat.Append("SELECT [uniqueguid], [pluginid], [blockreasonid] ");
					copyStat.Append("FROM [meces_spam] ");

				dropStat.Append("DROP TABLE [meces_spam]");

				finalCreateStat.Append("CREATE TABLE [meces_spam] ( ");
					finalCreateStat.Append("[uniqueguid] nvarChar(255) NOT NULL, ");
					finalCreateStat.Append("[pluginid] int, ");
					finalCreateStat.Append("[blockreasonid] int, ");
					finalCreateStat.Append("CONSTRAINT [PK_meces_spam] PRIMARY KEY ([uniqueguid], [pluginid]) ");
					finalCreateStat.Append(")");

				insertStat.Append("INSERT INTO [meces_spam] ([uniqueguid], [pluginid], [blockreasonid]) ");
					insertStat.Append("SELECT [uniqueguid], [pluginid], [blockreasonid] ");
					insertStat.Append("FROM [meces_spam2]");

				finalDropStat.Append("DROP TABLE [meces_spam2]");
			}
			else
			{
				createStat.Append("CREATE TABLE `meces_spam2` (");
					createStat.Append("`uniqueguid` VarChar(255) NOT NULL,  ");
					createStat.Append("`pluginid` long, ");
					createStat.Append("`blockreasonid` long, ");
					createStat.Append("CONSTRAINT `PK_meces_spam` PRIMARY KEY (`uniqueguid`, `pluginid`)");
					createStat.Append(")");

				copyStat.Append("INSERT INTO [meces_spam2] ([uniqueguid], [pluginid], [blockreasonid]) ");
					copyStat.Append("SELECT [uniqueguid], [pluginid], [blockreasonid] ");
					copyStat.Append("FROM [meces_spam] ");

				dropStat.Append("DROP TABLE [meces_spam]");

				finalCreateStat.Append("CREATE TABLE `meces_spam` ( ");
					finalCreateStat.Append("`uniqueguid` VarChar(255) NOT NULL, ");
					finalCreateStat.Append("`pluginid` long, ");
					finalCreateStat.Append("`blockreasonid` long, ");
					finalCreateStat.Append("CONSTRAINT `PK_meces_spam` PRIMARY KEY (`uniqueguid`, `pluginid`) ");
					finalCreateStat.Append(")");

				insertStat.Append("INSERT INTO [meces_spam] ([uniqueguid], [pluginid], [blockreasonid]) ");
					insertStat.Append("SELECT [uniqueguid], [pluginid], [blockreasonid] ");
					insertStat.Append("FROM [meces_spam2]");

				finalDropStat.Append("DROP TABLE [meces_spam2]");
			}

			commands.Add(createStat);
			commands.Add(copyStat);
			commands.Add(dropStat);
			commands.Add(finalCreateStat);
			commands.Add(insertStat);
			commands.Add(finalDropStat);

			foreach (var c in commands)
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = c.ToString();
					command.ExecuteNonQuery();
				}
			}
		}

		[CustomAction("UpgradeReportingDbSchema")]
		public static ActionResult UpgradeReportingDbSchema(Session session)
		{
			// An empty OLDBUILD or "0" means a fresh install, whose schema is already current.
			var oldVersionIn = session["OLDBUILD"];
			if (String.IsNullOrEmpty(oldVersionIn) || "0".Equals(oldVersionIn))
			{
				session.Log("UpgradeReportingDbSchema: not an upgrade, schema should be initialized correctly");
				return ActionResult.Success;
			}

			var oldBuild = 0;
			// Builds after 20121009 are skipped: OLDBUILD "20130115" returns here, while
			// "20120501" continues. A non-numeric OLDBUILD fails TryParse and so also continues to
			// schedule the upgrade.
			if (Int32.TryParse(oldVersionIn, out oldBuild) && 20121009 < oldBuild)
			{
				session.Log("UpgradeReportingDbSchema: Upgrading from recent build, schema should be up to date");
				return ActionResult.Success;
			}

			// The deferred action gets the install root through CustomActionData, because a
			// deferred action reads its input from there rather than from session properties.
			session.DoAction("DeferredUpgradeReportingDbSchema", new CustomActionData()
			                                                     	{
			                                                     		{"InstallPath", session["MEC.InstallRoot"]}
			                                                     	});

			return ActionResult.Success;
		}

		[CustomAction]
		public static ActionResult DeferredUpgradeReportingDbSchema(Session session)
		{
			string installPath = session.CustomActionData["InstallPath"];
			var log = SessionExtensions.GetLogger(session, "UpgradeReportingDbSchema");

			using (IConfiguration configuration = ConfigurationFactory.Open(installPath))
			{
				DbConnection connection = null;
				var backend = configuration.Reporting.BackendType;

				log.Info("Reporting Backend: [{0}]", backend);

				// Only the SQL Server backend is handled. Any other type logs an error and returns
				// Success without changing the schema.
				switch (backend)
				{
					case ReportingBackendType.MircosoftSqlServerDb:
						var sqlInfo = new SqlConnectionStringBuilder
						              	{
						              		DataSource = configuration.Reporting.Server,
						              		InitialCatalog = configuration.Reporting.DatabaseName,
						              		UserID = configuration.Reporting.Username,
						              		Password = LANDETROCrypto.SimpleDecrypt("<reporting-db-key>", configuration.Reporting.Password)
						              	};

						connection = new SqlConnection(sqlInfo.ToString());
						break;

					default:
						{
							log.Error("Failed to open DB Connection (no type)");
							return ActionResult.Success;
						}
				}
				log.Info("Opening connection [{0}]...", connection.DataSource);
				// Open is outside the try below, so an exception here propagates instead of being
				// logged as a schema error.
				connection.Open();
				if (connection.State != System.Data.ConnectionState.Open)
				{
					log.Warn("Failed to open DB Connection (not open)");
					connection.Dispose();
					return ActionResult.Success;
				}
				try
				{
					int version;
					using (var command = connection.CreateCommand())
					{
						command.CommandText = "SELECT [version] FROM [landetro_dle_db_version]";
						// The cast needs the version column to be an int. Only version 0 triggers
						// the rebuild. Any exception, including one from the rebuild, is logged
						// and the action still returns Success.
						version = (int)command.ExecuteScalar();
					}

					if (0 == version)
					{
						// latest upgrade
						UpgradeReportingDB_3182012(connection, backend);
					}
				}
				catch (Exception ex)
				{
					log.Error("Exception while updating reporting schema: {0}", ex);
				}
				finally
				{
					connection.Dispose();
				}
			}

			return ActionResult.Success;
		}
	}
}
