using System;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Model;
using MailEssentials.Configuration.Sections;
using MEC.Configuration.Base;
using Microsoft.Win32;

namespace MEC.Configuration
{
	/// <summary>
	/// Exchange's virus scanning interface (its VirusScan registry key, where the installer
	/// registers the product), the scan engines' licence gates and the reporting database
	/// settings (kept by MailEssentials.Configuration, read by the reporting service).
	/// </summary>
	public partial class RemotingHelper
	{
		private const string VsapiKey = @"SYSTEM\CurrentControlSet\Services\MSExchangeIS\VirusScan";

		public VSAPIObj GetVsapiOptions()
		{
			VSAPIObj options = new VSAPIObj();
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(VsapiKey))
			{
				if (key == null)
					return options;
				options.IsEnabled = Convert.ToInt32(key.GetValue("Enabled", 0)) != 0;
				options.IsBackgroundScanningEnabled = Convert.ToInt32(key.GetValue("BackgroundScanning", 0)) != 0;
				options.IsProactiveScanningEnabled = Convert.ToInt32(key.GetValue("ProactiveScanning", 0)) != 0;
				options.IsReloadNow = Convert.ToInt32(key.GetValue("ReloadNow", 0)) != 0;
				options.Library = Convert.ToString(key.GetValue("Library"));
			}
			return options;
		}

		/// <summary>Writes the switches to the VirusScan key; the library stays as registered unless one is given.</summary>
		public void SetVsapiOptions(VSAPIObj vsapiOptions)
		{
			if (vsapiOptions == null)
				throw new ArgumentNullException("vsapiOptions");
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(VsapiKey))
			{
				key.SetValue("Enabled", vsapiOptions.IsEnabled ? 1 : 0, RegistryValueKind.DWord);
				key.SetValue("BackgroundScanning", vsapiOptions.IsBackgroundScanningEnabled ? 1 : 0, RegistryValueKind.DWord);
				key.SetValue("ProactiveScanning", vsapiOptions.IsProactiveScanningEnabled ? 1 : 0, RegistryValueKind.DWord);
				key.SetValue("ReloadNow", vsapiOptions.IsReloadNow ? 1 : 0, RegistryValueKind.DWord);
				if (!string.IsNullOrEmpty(vsapiOptions.Library))
					key.SetValue("Library", vsapiOptions.Library);
			}
			Log.Info("SetVsapiOptions: enabled {0}, background {1}, proactive {2}", vsapiOptions.IsEnabled,
				vsapiOptions.IsBackgroundScanningEnabled, vsapiOptions.IsProactiveScanningEnabled);
		}

		/// <summary>The Avira engine may scan only while the licence allows it.</summary>
		public bool AviraEnabled()
		{
			return B_LicenceUsable();
		}

		/// <summary>The Sophos engine may scan only while the licence allows it.</summary>
		public bool SophosEnabled()
		{
			return B_LicenceUsable();
		}

		/// <summary>The reporting database settings (without the auto-purge part).</summary>
		public ReportingConfigurationObj GetReportingSettings()
		{
			RequireAntispamDb();
			using (IConfiguration configuration = ConfigurationFactory.Open(SuitePathOrSuiteKey))
			{
				ReportingSettings reporting = configuration.Reporting;
				ReportingConfigurationObj settings = new ReportingConfigurationObj();
				settings.IsEnabled = reporting.IsEnabled;
				switch (reporting.BackendType)
				{
					case ReportingBackendType.MircosoftSqlServerDb:
						settings.ReportingDatabaseType = ReportingDatabaseType.SQLServer;
						break;
					case ReportingBackendType.FirebirdDb:
						settings.ReportingDatabaseType = ReportingDatabaseType.Firebird;
						break;
					default:
						settings.ReportingDatabaseType = ReportingDatabaseType.Null;
						break;
				}
				settings.FirebirdPath = reporting.Path;
				settings.SQLServer = reporting.Server;
				settings.Database = reporting.DatabaseName;
				settings.SQLUser = reporting.Username;
				settings.SQLPassword = reporting.Password;
				return settings;
			}
		}

		public void SetReportingSettings(ReportingConfigurationObj rSettings)
		{
			if (rSettings == null)
				throw new ArgumentNullException("rSettings");
			RequireAntispamDb();
			using (IConfiguration configuration = ConfigurationFactory.Open(SuitePathOrSuiteKey))
			{
				ReportingSettings reporting = configuration.Reporting;
				reporting.IsEnabled = rSettings.IsEnabled;
				if (rSettings.ReportingDatabaseType == ReportingDatabaseType.SQLServer)
					reporting.BackendType = ReportingBackendType.MircosoftSqlServerDb;
				else if (rSettings.ReportingDatabaseType == ReportingDatabaseType.Firebird)
					reporting.BackendType = ReportingBackendType.FirebirdDb;
				reporting.Path = rSettings.FirebirdPath;
				reporting.Server = rSettings.SQLServer;
				reporting.DatabaseName = rSettings.Database;
				reporting.Username = rSettings.SQLUser;
				reporting.Password = rSettings.SQLPassword;
			}
			AntiSpamWriteRefresh();
			Log.Info("SetReportingSettings: {0}", rSettings.ReportingDatabaseType);
		}
	}
}
