using System;
using System.Collections;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using FirebirdSql.Data.FirebirdClient;
using MailEssentials.Configuration.Sections;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;

namespace MEC.Configuration
{
	/// <summary>
	/// Reporting database checks (SQL Server or Firebird, as the reporting parts connect), the
	/// reporting settings with the auto-purge retention (Rule://reportingautopurge/&lt;AutoPurge&gt;),
	/// and the archiving of the SMTP configuration history (anti-spam configuration database).
	/// </summary>
	public partial class RemotingHelper
	{
		/// <summary>Whether a connection to the reporting database of the settings opens.</summary>
		public bool TestConnection(ReportingConfigurationObj rSettings)
		{
			if (rSettings == null)
				return false;
			try
			{
				if (rSettings.ReportingDatabaseType == ReportingDatabaseType.SQLServer)
				{
					SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
					builder.DataSource = rSettings.SQLServer;
					builder.InitialCatalog = rSettings.Database ?? string.Empty;
					builder.UserID = rSettings.SQLUser ?? string.Empty;
					builder.Password = rSettings.SQLPassword ?? string.Empty;
					builder.ConnectTimeout = 15;
					using (SqlConnection connection = new SqlConnection(builder.ToString()))
						connection.Open();
					return true;
				}
				if (rSettings.ReportingDatabaseType == ReportingDatabaseType.Firebird)
				{
					FbConnectionStringBuilder builder = new FbConnectionStringBuilder();
					builder.UserID = "SYSDBA";
					builder.Password = "masterkey";
					builder.Database = rSettings.FirebirdPath;
					builder.ServerType = FbServerType.Embedded;
					builder.Pooling = false;
					builder.ApplicationName = "RemotingHelper"; // named, as QuarStoreFB's FbStore says why
					using (FbConnection connection = new FbConnection(builder.ToString()))
						connection.Open();
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				Log.Error("TestConnection ({0}): {1}", rSettings.ReportingDatabaseType, ex.Message);
				return false;
			}
		}

		/// <summary>Checks that the settings name a database and that it can be reached.</summary>
		public bool ValidateReportingSettings(ReportingConfigurationObj rSettings)
		{
			if (rSettings == null)
				return false;
			switch (rSettings.ReportingDatabaseType)
			{
				case ReportingDatabaseType.SQLServer:
					if (string.IsNullOrEmpty(rSettings.SQLServer) || string.IsNullOrEmpty(rSettings.Database))
						return false;
					break;
				case ReportingDatabaseType.Firebird:
					if (string.IsNullOrEmpty(rSettings.FirebirdPath))
						return false;
					break;
				default:
					return false;
			}
			return TestConnection(rSettings);
		}

		/// <summary>The reporting settings with the auto-purge switch and retention period (months).</summary>
		public ReportingConfigurationObj GetReportingSettingsWithRetention()
		{
			ReportingConfigurationObj settings = Self.GetReportingSettings() ?? new ReportingConfigurationObj();
			IRule rule = Rules.Read("Rule://reportingautopurge/<AutoPurge>");
			try
			{
				settings.RetentionPeriod = Convert.ToInt32(rule.GetValue("RETENTIONPERIOD"));
				settings.IsAutoPurgingEnabled = Convert.ToBoolean(rule.GetValue("ENABLED"));
			}
			finally
			{
				rule.Close();
			}
			return settings;
		}

		public int ArchiveSmtpConfigHistory(int retentionMonths, string archivePath)
		{
			return new SmtpConfigRetentionService(AntispamDbConnectionString()).ArchiveOldHistory(retentionMonths, archivePath);
		}

		public int GetOldSmtpHistoryCount(int retentionMonths)
		{
			return new SmtpConfigRetentionService(AntispamDbConnectionString()).GetOldHistoryCount(retentionMonths);
		}

		public Hashtable GetSmtpHistoryStatistics()
		{
			return new SmtpConfigRetentionService(AntispamDbConnectionString()).GetHistoryStatistics();
		}

		/// <summary>The anti-spam configuration database (Antispam\config.mdb of the suite folder), as MailEssentials.Configuration opens it.</summary>
		private static string AntispamDbConnectionString()
		{
			OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
			builder.Provider = Environment.Is64BitProcess ? "Microsoft.ACE.OLEDB.12.0" : "microsoft.jet.oledb.4.0";
			builder.DataSource = Path.Combine(SuitePath, "Antispam", "config.mdb");
			return builder.ToString();
		}
	}
}
