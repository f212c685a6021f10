using System;
using System.IO;
using FenvoDex;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// Microsoft 365 connection: the Graph settings (Ms365GraphSettings.xml in the settings folder,
	/// client secret kept encrypted), the state of the Graph sync that the sync pushes
	/// (Ms365GraphSyncState.xml), the "Sync now" requests and the generated PowerShell scripts.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string Ms365SettingsFile = "Ms365GraphSettings.xml";
		private const string Ms365SyncStateFile = "Ms365GraphSyncState.xml";

		private static readonly object _ms365Lock = new object();
		private static DateTime? _ms365SyncNowRequestUtc;

		/// <summary>The saved Graph settings with the client secret decrypted; null when none were saved.</summary>
		public Ms365GraphSettings GetMs365GraphSettings()
		{
			lock (_ms365Lock)
			{
				Ms365GraphSettings settings = LoadSettings<Ms365GraphSettings>(Ms365SettingsFile);
				if (settings == null)
					return null;
				if (!string.IsNullOrEmpty(settings.ClientSecret))
					settings.ClientSecret = LANDETROCrypto.SimpleDecrypt(MEEncryptKeys.Ms365GraphClientSecret, settings.ClientSecret);
				settings.ClientSecretEndDateUtc = ToUtc(settings.ClientSecretEndDateUtc);
				return settings;
			}
		}

		public void SetMs365GraphSettings(Ms365GraphSettings settings)
		{
			if (settings == null)
				throw new ArgumentNullException("settings");
			lock (_ms365Lock)
			{
				string plainSecret = settings.ClientSecret;
				try
				{
					if (!string.IsNullOrEmpty(plainSecret))
					{
						settings.ClientSecret = LANDETROCrypto.SimpleEncrypt(MEEncryptKeys.Ms365GraphClientSecret, plainSecret);
						if (settings.ClientSecret == null)
							throw new InvalidOperationException("The client secret could not be encrypted.");
					}
					SaveSettings(Ms365SettingsFile, settings);
				}
				finally
				{
					settings.ClientSecret = plainSecret;
				}
			}
			Log.Info("SetMs365GraphSettings: enabled={0}, tenant={1}, mode={2}", settings.IsEnabled, settings.TenantId, settings.QuarantineMode);
		}

		/// <summary>The last state the Graph sync pushed; null before its first push.</summary>
		public Ms365GraphSyncState GetMs365GraphSyncState()
		{
			Ms365GraphSyncState state;
			lock (_ms365Lock)
			{
				state = LoadSettings<Ms365GraphSyncState>(Ms365SyncStateFile);
			}
			if (state != null)
			{
				state.LastSuccessfulSyncUtc = ToUtc(state.LastSuccessfulSyncUtc);
				state.LastErrorNotificationUtc = ToUtc(state.LastErrorNotificationUtc);
				state.SecretExpiringNotifiedForEndDateUtc = ToUtc(state.SecretExpiringNotifiedForEndDateUtc);
				state.SecretExpiredNotifiedForEndDateUtc = ToUtc(state.SecretExpiredNotifiedForEndDateUtc);
			}
			return state;
		}

		/// <summary>A UTC time read back from XML, where the serializer hands it back as local time.</summary>
		private static DateTime? ToUtc(DateTime? value)
		{
			if (!value.HasValue)
				return null;
			return value.Value.Kind == DateTimeKind.Local ? value.Value.ToUniversalTime() : DateTime.SpecifyKind(value.Value, DateTimeKind.Utc);
		}

		public void SetMs365GraphSyncState(Ms365GraphSyncState state)
		{
			if (state == null)
				throw new ArgumentNullException("state");
			lock (_ms365Lock)
			{
				SaveSettings(Ms365SyncStateFile, state);
			}
		}

		public void RequestMs365GraphSyncNow()
		{
			lock (_ms365Lock)
			{
				_ms365SyncNowRequestUtc = DateTime.UtcNow;
			}
			Log.Info("RequestMs365GraphSyncNow: requested at {0:u}", _ms365SyncNowRequestUtc);
		}

		public DateTime? GetMs365GraphSyncNowRequestUtc()
		{
			lock (_ms365Lock)
			{
				return _ms365SyncNowRequestUtc;
			}
		}

		public string GenerateMs365PowerShellScript(string gatewayPublicIps, Ms365QuarantineMode quarantineMode)
		{
			return Ms365PowerShellScriptGenerator.Generate(gatewayPublicIps, quarantineMode);
		}

		public string GenerateMs365GraphAppSetupPowerShellScript()
		{
			return Ms365PowerShellScriptGenerator.GenerateGraphAppSetup();
		}

		/// <summary>Logs a message that passed through while the Graph sync was stale.</summary>
		public bool InsertMs365StaleSyncLogItem(EmailLog logItem)
		{
			if (logItem == null)
				return false;
			try
			{
				InsertLogItem(logItem);
				return true;
			}
			catch (Exception ex)
			{
				Log.Error("InsertMs365StaleSyncLogItem: {0}", ex.Message);
				return false;
			}
		}
	}
}
