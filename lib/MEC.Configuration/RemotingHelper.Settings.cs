using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Net;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ExInfoStore;
using MEC.Configuration.Base.HtmlSanitizer;
using MEC.ConfigurationServices;

namespace MEC.Configuration
{
	/// <summary>
	/// Settings of single features: directory, patches, language detection, IP blocklist, HTML
	/// sanitizer, shared (general) settings, Exchange/EWS account, roles, event log.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string ADSettingsFile = "ADSettings.xml";
		private const string PatchSettingsFile = "PatchSettings.xml";
		private const string LanguageDetectionFile = "LanguageDetection.xml";
		private const string IPBlocklistFile = "IPBlocklist.xml";
		/// <summary>The event log the product's notifications are written to (NotificationSubsystem).</summary>
		private const string ProductEventLog = "LANDETRO MailEssentials";

		#region directory

		public void SetADSettings(ADSettings settings)
		{
			if (settings == null)
				throw new ArgumentNullException("settings");
			SaveSettings(ADSettingsFile, settings);
		}

		public ADSettings GetADSettings()
		{
			ADSettings settings = LoadSettings<ADSettings>(ADSettingsFile);
			if (settings == null)
				settings = new ADSettings { IsLocalAD = true };
			if (settings.RemoteAD == null)
				settings.RemoteAD = new RemoteAD();
			return settings;
		}

		/// <summary>The e-mail address of the directory object with the given objectGUID.</summary>
		public string GetEmailFromUserId(string objectguid)
		{
			if (string.IsNullOrWhiteSpace(objectguid))
				return string.Empty;
			Guid guid;
			if (!Guid.TryParse(objectguid, out guid))
				return string.Empty;
			try
			{
				using (DirectoryEntry entry = new DirectoryEntry("LDAP://<GUID=" + guid.ToString("D") + ">"))
				{
					object mail = entry.Properties["mail"].Value;
					return mail == null ? string.Empty : mail.ToString();
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetEmailFromUserId: {0}: {1}", objectguid, ex.Message);
				return string.Empty;
			}
		}

		/// <summary>The roles the user management list gives the SID.</summary>
		public Roles GetUserRoles(string sid)
		{
			Roles roles = Roles.BasicUser;
			if (string.IsNullOrEmpty(sid))
				return roles;
			UserManagement users = Self.GetUserManagementObject();
			foreach (string name in users.GetRoles(sid))
			{
				Roles role;
				if (Enum.TryParse(name, out role))
					roles |= role;
			}
			return roles;
		}

		#endregion

		#region patches, language detection, IP blocklist

		public void SetPatchSettings(PatchSettings settings)
		{
			if (settings == null)
				throw new ArgumentNullException("settings");
			SaveSettings(PatchSettingsFile, settings);
		}

		public PatchSettings GetPatchSettings()
		{
			return LoadSettings<PatchSettings>(PatchSettingsFile) ?? new PatchSettings();
		}

		public LanguageDetectionObj GetLanguageDetectionInfo()
		{
			return LoadSettings<LanguageDetectionObj>(LanguageDetectionFile) ?? new LanguageDetectionObj();
		}

		public void SetLanguageDetectionInfo(LanguageDetectionObj languageDetection)
		{
			if (languageDetection == null)
				throw new ArgumentNullException("languageDetection");
			SaveSettings(LanguageDetectionFile, languageDetection);
		}

		public IPBlocklistObj GetIPBlocklistInfo()
		{
			return LoadSettings<IPBlocklistObj>(IPBlocklistFile) ?? new IPBlocklistObj();
		}

		/// <summary>Stores the IP blocklist; new entries (Id 0) get the next free id.</summary>
		public void SetIPBlocklistInfo(IPBlocklistObj ipBlocklist)
		{
			if (ipBlocklist == null)
				throw new ArgumentNullException("ipBlocklist");
			int maxId = 0;
			foreach (IPBlocklistItemObj item in ipBlocklist.IPBlocklist)
				maxId = Math.Max(maxId, item.Id);
			foreach (IPBlocklistItemObj item in ipBlocklist.IPBlocklist)
			{
				if (item.Id <= 0)
					item.Id = ++maxId;
			}
			SaveSettings(IPBlocklistFile, ipBlocklist);
		}

		#endregion

		#region rules

		/// <summary>
		/// Writes the HTML sanitizer switches into its rule (Rule://htmscriptremover/&lt;id&gt;), the
		/// fields the scanning side and the REST API read.
		/// </summary>
		public void UpdateHtmlSanitizer(HtmlSanitizerObj data)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			ConfigurationService cs = Rules;
			IRule rule = cs.Read(RULETYPES.URLPREFIX + RULETYPES.HTMSCRIPTREMOVER + RULETYPES.SEP + (data.ID ?? HtmlSanitizerObj.GlobalId));
			try
			{
				rule.SetValue("ENABLERULE", data.IsEnabled.ToString());
				rule.SetValue("SCANINBOUND", data.ScanInbound.ToString());
				rule.SetValue("SCANOUTBOUND", data.ScanOutbound.ToString());
				cs.Write(rule, false);
			}
			finally
			{
				rule.Close();
			}
		}

		/// <summary>The general settings shared by the anti-spam and anti-malware sides.</summary>
		public SharedSettingsObj GetSharedSettingsInfo()
		{
			IRemotingHelper self = Self;
			ConfigurationService cs = Rules;
			SharedSettingsObj info = new SharedSettingsObj();

			IRule general = cs.Read("Rule://general/<General>");
			try
			{
				info.AdministratorEmail = Convert.ToString(general.GetValue(GENERAL.MANAGEREMAIL));
				info.BindingInstance = Convert.ToInt32(general.GetValue("SMTPSVCINSTANCE"));
			}
			finally
			{
				general.Close();
			}
			info.LocalDomains = self.GetSharedSettingsDomainList();

			IRule update = cs.Read("Rule://autoupdate/<global>");
			try
			{
				info.PreferredServer = Convert.ToInt32(update.GetValue("PREFERREDSITE"));
				info.IsEnableProxy = Convert.ToBoolean(update.GetValue("PROXYENABLED"));
				info.ProxyServer = Convert.ToString(update.GetValue("PROXYSERVER"));
				info.ProxyPort = Convert.ToInt32(update.GetValue("PROXYPORT"));
				info.IsEnableProxyAuthentication = Convert.ToBoolean(update.GetValue("PROXYAUTHENABLED"));
				string user = Convert.ToString(update.GetValue("PROXYUSER"));
				if (user != string.Empty)
					info.ProxyUsername = self.DecryptProxyString(user);
				string password = Convert.ToString(update.GetValue("PROXYPW"));
				if (password != string.Empty)
					info.ProxyPassword = self.DecryptProxyString(password);
			}
			finally
			{
				update.Close();
			}

			if (!self.IsUsingGFIMESMTP())
				info.SmtpServers = self.GetSmtpServers();
			if (self.GetInstallType() == "ADO")
			{
				info.LocalUsers = self.GetLocalUsers();
				info.LocalUsers.Sort();
			}

			ScanningGroupsManagerObj groups = new ScanningGroupsManagerObj();
			groups.IsAntiMalwareEnabled = GroupEnabled(cs, "Rule://plugingroups/<AntiMalware>");
			groups.IsContentFilteringEnabled = GroupEnabled(cs, "Rule://plugingroups/<ContentFiltering>");
			self.GetScanningGroupsInfo(ref groups);
			info.SharedGroupsManager = groups;
			return info;
		}

		private static bool GroupEnabled(ConfigurationService cs, string ruleId)
		{
			IRule rule = cs.Read(ruleId);
			try
			{
				return Convert.ToBoolean(rule.GetValue(PLUGINGROUPS.ENABLED));
			}
			finally
			{
				rule.Close();
			}
		}

		#endregion

		#region Exchange (EWS)

		/// <summary>The account the product uses towards Exchange, as the configuration service keeps it.</summary>
		public string GetExchangeUsername()
		{
			try
			{
				SelraNix.ML.MECS.IConfiguration config = new MEC.RemotingActivator().GetObject<SelraNix.ML.MECS.IConfiguration>();
				string user, password;
				config.GetMoveToExchangeUsernamePassword(out user, out password);
				return user;
			}
			catch (Exception ex)
			{
				Log.Error("GetExchangeUsername: {0}", ex.Message);
				return string.Empty;
			}
		}

		/// <summary>
		/// Reaches the Exchange Web Services endpoint (the given URL, else the autodiscover service
		/// of the Exchange account's domain) as the service account.
		/// </summary>
		public EWS_TEST_STATUS EWSTestUser(bool isAutoDiscovery, string url)
		{
			string target = url;
			if (isAutoDiscovery || string.IsNullOrWhiteSpace(url))
			{
				string user = GetExchangeUsername() ?? string.Empty;
				int at = user.IndexOf('@');
				if (at < 0)
					return EWS_TEST_STATUS.AutoDiscoverException;
				target = "https://autodiscover." + user.Substring(at + 1) + "/autodiscover/autodiscover.xml";
			}
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
				request.Credentials = CredentialCache.DefaultNetworkCredentials;
				request.Timeout = 30000;
				using (request.GetResponse())
					return EWS_TEST_STATUS.Success;
			}
			catch (WebException wex)
			{
				HttpWebResponse response = wex.Response as HttpWebResponse;
				Log.Info("EWSTestUser: {0}: {1}", target, wex.Message);
				if (response == null)
					return isAutoDiscovery ? EWS_TEST_STATUS.AutoDiscoverException : EWS_TEST_STATUS.GenericFail;
				if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
					return EWS_TEST_STATUS.ImpersonationFail;
				return EWS_TEST_STATUS.GenericFail;
			}
			catch (Exception ex)
			{
				Log.Error("EWSTestUser: {0}: {1}", target, ex.Message);
				return EWS_TEST_STATUS.GenericFail;
			}
		}

		#endregion

		#region event log

		/// <summary>The product's errors and warnings in its event log, newest first.</summary>
		public List<EventLogConfig> GetEventLogs()
		{
			return ReadEventLog(true);
		}

		/// <summary>Every entry of the product's event log, newest first.</summary>
		public List<EventLogConfig> GetAllEventLogs()
		{
			return ReadEventLog(false);
		}

		private List<EventLogConfig> ReadEventLog(bool problemsOnly)
		{
			List<EventLogConfig> result = new List<EventLogConfig>();
			try
			{
				if (!EventLog.Exists(ProductEventLog))
					return result;
				using (EventLog log = new EventLog(ProductEventLog))
				{
					foreach (EventLogEntry entry in log.Entries)
					{
						if (problemsOnly && entry.EntryType != EventLogEntryType.Error && entry.EntryType != EventLogEntryType.Warning)
							continue;
						result.Add(new EventLogConfig
						{
							EventID = (int)(entry.InstanceId & 0xFFFF),
							EntryType = entry.EntryType,
							IsLoggingEnabled = true,
							Log = entry.Message ?? string.Empty,
							Date = entry.TimeGenerated
						});
					}
				}
				result.Reverse();
			}
			catch (Exception ex)
			{
				Log.Error("Reading the event log {0}: {1}", ProductEventLog, ex.Message);
			}
			return result;
		}

		#endregion
	}
}
