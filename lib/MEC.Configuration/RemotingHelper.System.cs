using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using FenvoDex;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using Microsoft.Win32;

namespace MEC.Configuration
{
	/// <summary>
	/// Host and product facts (install type, language, directory, services, Exchange role, SMTP
	/// binding), the product's string protection, user lookups, the scanning groups switch, the
	/// reporting switch, DKIM settings of the local domains and the log files.
	/// </summary>
	public partial class RemotingHelper
	{
		/// <summary>Key the auto-update and patch services use for proxy credentials.</summary>
		private const string ProxyKey = "PROXY_KEY_PLACEHOLDER";
		/// <summary>Key the reporting side uses for the reporting database password.</summary>
		internal const string SimpleKey = "{CRYPTO-KEY-PLACEHOLDER}";
		private const string ScanningGroupsFile = "ScanningGroups.xml";
		private const string UserModeAD = "GFIADCACHE";
		private const string UserModeLocal = "ADO";

		private static bool _userListSourceChanged;

		#region helper state

		public void RemoveSpecificCache(string key)
		{
			if (key == null)
				return;
			lock (_stateLock)
				_specificCache.Remove(key);
		}

		/// <summary>Set when the user list source changed, so that the web pages rebuild what they keep.</summary>
		public bool IsUserListSourceChanged
		{
			get { return _userListSourceChanged; }
			set { _userListSourceChanged = value; }
		}

		#endregion

		#region product facts (registry)

		/// <summary>The suite's registry key (HKLM), from the [registrykey] suitekey of registrykey.ini.</summary>
		private static string SuiteKey()
		{
			foreach (string dir in new[] { ProductPath, AppDomain.CurrentDomain.BaseDirectory, ConfigDir })
			{
				string ini = Path.Combine(dir, "registrykey.ini");
				if (!File.Exists(ini))
					continue;
				bool inSection = false;
				foreach (string raw in File.ReadAllLines(ini))
				{
					string line = raw.Trim();
					if (line.StartsWith("[") && line.EndsWith("]"))
						inSection = line.Equals("[registrykey]", StringComparison.OrdinalIgnoreCase);
					else if (inSection && line.StartsWith("suitekey", StringComparison.OrdinalIgnoreCase) && line.Contains("="))
						return line.Substring(line.IndexOf('=') + 1).Trim();
				}
			}
			return null;
		}

		private static object ReadSuiteValue(string subKey, string name)
		{
			string suiteKey = SuiteKey();
			if (string.IsNullOrEmpty(suiteKey))
				return null;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(suiteKey.TrimEnd('\\') + "\\" + subKey))
				return key == null ? null : key.GetValue(name);
		}

		private static void WriteSuiteValue(string subKey, string name, object value)
		{
			string suiteKey = SuiteKey();
			if (string.IsNullOrEmpty(suiteKey))
				throw new InvalidOperationException("registrykey.ini gives no suite key");
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(suiteKey.TrimEnd('\\') + "\\" + subKey))
				key.SetValue(name, value);
		}

		/// <summary>The language the product was installed in (HKLM &lt;suitekey&gt;\Config, value language), "en" when none is set.</summary>
		public string GetInstalledLanguage()
		{
			try
			{
				object language = ReadSuiteValue("Config", "language");
				if (language != null && language.ToString().Trim().Length > 0)
					return language.ToString().Trim();
			}
			catch (Exception ex)
			{
				Log.Error("GetInstalledLanguage: {0}", ex.Message);
			}
			return "en";
		}

		/// <summary>The user mode: "GFIADCACHE" (Active Directory) or "ADO" (SMTP, local users), HKLM &lt;suitekey&gt;\EmailSecurity\Config usermode.</summary>
		public string GetInstallType()
		{
			object mode = ReadSuiteValue("EmailSecurity\\Config", "usermode");
			return mode != null && UserModeLocal.Equals(mode.ToString(), StringComparison.OrdinalIgnoreCase) ? UserModeLocal : UserModeAD;
		}

		/// <summary>The id of this installation (HKLM &lt;suitekey&gt;, value uniqueid); one is made and kept when there is none.</summary>
		public string GetInstallationGuid()
		{
			object id = ReadSuiteValue(string.Empty, "uniqueid");
			Guid guid;
			if (id != null && Guid.TryParse(id.ToString(), out guid))
				return guid.ToString("D");
			guid = Guid.NewGuid();
			WriteSuiteValue(string.Empty, "uniqueid", guid.ToString("D"));
			return guid.ToString("D");
		}

		/// <summary>Whether the web pages may show the advanced settings (app setting AdvancedRequests).</summary>
		public bool GetAdvancedRequests()
		{
			bool advanced;
			return bool.TryParse(ConfigurationManager.AppSettings["AdvancedRequests"], out advanced) && advanced;
		}

		/// <summary>Yes/No value of a database column: 0 is false, anything else true.</summary>
		public bool GetBooleanDBValue(int value)
		{
			return value != 0;
		}

		/// <summary>The database form of a Yes/No value (Jet's true is -1).</summary>
		public int GetIntDBValue(bool value)
		{
			return value ? -1 : 0;
		}

		#endregion

		#region users and directory

		/// <summary>Checks a user's password: against the domain the machine belongs to (isAD), else against the machine's accounts.</summary>
		public bool IsAuthenticate(string username, string password, bool isAD)
		{
			if (string.IsNullOrEmpty(username))
				return false;
			string domain = null;
			if (isAD)
			{
				int slash = username.IndexOf('\\');
				if (slash > 0)
				{
					domain = username.Substring(0, slash);
					username = username.Substring(slash + 1);
				}
				else if (!username.Contains("@"))
					domain = Environment.UserDomainName;
			}
			return IsAuthenticate(username, password, domain);
		}

		/// <summary>Switches the access list between directory users and the machine's users, and marks the change for the web pages.</summary>
		public void ChangeUserListSource(bool useAD)
		{
			UserManagement users = GetUserManagementObject();
			users.UsingActiveDirectory = useAD;
			SaveUserManagementObject(users);
			_userListSourceChanged = true;
			Log.Info("ChangeUserListSource: {0}", useAD ? "Active Directory" : "local users");
		}

		/// <summary>Whether a directory answers (RootDSE gives a default naming context).</summary>
		public bool IsActiveDirectoryAvailable()
		{
			try
			{
				using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE"))
					return !string.IsNullOrEmpty(Convert.ToString(rootDse.Properties["defaultNamingContext"].Value));
			}
			catch (Exception ex)
			{
				Log.Info("IsActiveDirectoryAvailable: {0}", ex.Message);
				return false;
			}
		}

		public bool IsJoinedToDomain()
		{
			try
			{
				return System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain() != null;
			}
			catch (Exception ex)
			{
				Log.Info("IsJoinedToDomain: {0}", ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Users, groups and public folders of the directory whose name or address starts with the
		/// text; each entry is { kind ("ADUser", "ADGroup", "PublicFolder"), name, e-mail, aliases
		/// separated by ";", e-mail }. The second argument is not used.
		/// </summary>
		public ArrayList FindUser(string userStr, int dummy)
		{
			ArrayList result = new ArrayList();
			if (string.IsNullOrWhiteSpace(userStr))
				return result;
			string text = LdapEscape(userStr.Trim()) + "*";
			SearchMailRecipients(string.Format("(&(mail=*)(|(cn={0})(displayName={0})(mail={0})(proxyAddresses=smtp:{0})))", text), result);
			return result;
		}

		/// <summary>All users, groups and public folders of the directory that have an e-mail address (entries as FindUser's).</summary>
		public ArrayList FindUsers()
		{
			ArrayList result = new ArrayList();
			SearchMailRecipients("(&(mail=*)(|(objectCategory=person)(objectCategory=group)(objectClass=publicFolder)))", result);
			return result;
		}

		private static void SearchMailRecipients(string filter, ArrayList result)
		{
			using (DirectorySearcher searcher = new DirectorySearcher(filter))
			{
				foreach (string property in new[] { "objectClass", "displayName", "cn", "mail", "proxyAddresses" })
					searcher.PropertiesToLoad.Add(property);
				using (SearchResultCollection found = searcher.FindAll())
				{
					foreach (SearchResult item in found)
					{
						string kind = "ADUser";
						foreach (object cls in item.Properties["objectClass"])
						{
							if ("group".Equals(Convert.ToString(cls), StringComparison.OrdinalIgnoreCase))
								kind = "ADGroup";
							else if ("publicFolder".Equals(Convert.ToString(cls), StringComparison.OrdinalIgnoreCase))
								kind = "PublicFolder";
						}
						string name = FirstString(item, "displayName") ?? FirstString(item, "cn") ?? string.Empty;
						string mail = FirstString(item, "mail") ?? string.Empty;
						List<string> aliases = new List<string>();
						foreach (object proxy in item.Properties["proxyAddresses"])
						{
							string address = Convert.ToString(proxy);
							if (address.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase))
								aliases.Add(address.Substring(5));
						}
						result.Add(new[] { kind, name, mail, string.Join(";", aliases), mail });
					}
				}
			}
		}

		private static string FirstString(SearchResult item, string property)
		{
			ResultPropertyValueCollection values = item.Properties[property];
			return values != null && values.Count > 0 ? Convert.ToString(values[0]) : null;
		}

		#endregion

		#region string protection

		/// <summary>Encrypts a proxy user name or password the way the update services read it back.</summary>
		public string EncryptProxyString(string strEnc)
		{
			return LANDETROCrypto.SimpleEncrypt(ProxyKey, strEnc ?? string.Empty);
		}

		public string DecryptProxyString(string strDec)
		{
			return LANDETROCrypto.SimpleDecrypt(ProxyKey, strDec ?? string.Empty);
		}

		/// <summary>Protects a string for the anti-malware side (user store data protection, UTF-8, Base64), as its plug-ins read the directory password.</summary>
		public string EncryptMSECString(string strEnc)
		{
			byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(strEnc ?? string.Empty), null, DataProtectionScope.CurrentUser);
			return Convert.ToBase64String(data);
		}

		public string DecryptMSECString(string strDec)
		{
			byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(strDec ?? string.Empty), null, DataProtectionScope.CurrentUser);
			return Encoding.UTF8.GetString(data);
		}

		/// <summary>Encrypts the reporting database password.</summary>
		public string SimpleEncrypt(string szData)
		{
			return LANDETROCrypto.SimpleEncrypt(SimpleKey, szData ?? string.Empty);
		}

		public string SimpleDecrypt(string szData)
		{
			return LANDETROCrypto.SimpleDecrypt(SimpleKey, szData ?? string.Empty);
		}

		#endregion

		#region services and hosts

		/// <summary>Starts a Windows service and waits up to a minute for it to run.</summary>
		public void StartService(string serviceName)
		{
			if (string.IsNullOrEmpty(serviceName))
				throw new ArgumentException("No service name given", "serviceName");
			using (ServiceController service = new ServiceController(serviceName))
			{
				if (service.Status == ServiceControllerStatus.Running)
					return;
				if (service.Status != ServiceControllerStatus.StartPending)
					service.Start();
				service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
				Log.Info("StartService: {0} running", serviceName);
			}
		}

		/// <summary>The Exchange version and roles of this server (Rule://exchenv/exchenv).</summary>
		public ExchangeInfoObj GetExchangeInfo()
		{
			ExchangeInfoObj info = new ExchangeInfoObj();
			ConfigurationService rules = Rules;
			IRule rule = rules.Read(RULETYPES.URLPREFIX + RULETYPES.EXCHENV + RULETYPES.SEP + RULEID.EXCHENV);
			try
			{
				info.Id = RULEID.EXCHENV;
				info.ModExch = Convert.ToInt32(rule.GetValue(EXCHENV.MODEXCH));
				info.ModRole = Convert.ToInt32(rule.GetValue(EXCHENV.MODEROLE));
				info.IsMailboxServer = Convert.ToBoolean(rule.GetValue(EXCHENV.ISMAILBOXSERVER));
				info.IsHubTransportServer = Convert.ToBoolean(rule.GetValue(EXCHENV.ISHUBTRANSPORTSERVER));
				info.IsEdgeServer = Convert.ToBoolean(rule.GetValue(EXCHENV.ISEDGESERVER));
				info.IsUnifiedMessagingServer = Convert.ToBoolean(rule.GetValue(EXCHENV.ISUNIFIEDMESSAGINGSERVER));
				info.IsClientAccessServer = Convert.ToBoolean(rule.GetValue(EXCHENV.ISCLIENTACCESSSERVER));
			}
			finally
			{
				rule.Close();
			}
			// mail goes into an Exchange folder through EWS, which Exchange 2007 and later serve
			info.MoveToExchangeFodlerEnabled = info.ModExch >= 3;
			return info;
		}

		/// <summary>Binds the product to another IIS SMTP virtual server (general rule, SMTPSVCINSTANCE).</summary>
		public bool ChangeBindingStarter(int smtpinstance)
		{
			if (smtpinstance < 1)
				return false;
			try
			{
				ConfigurationService rules = Rules;
				IRule rule = rules.Read("Rule://general/<General>");
				try
				{
					rule.SetValue("SMTPSVCINSTANCE", smtpinstance);
					rules.Write(rule, false);
				}
				finally
				{
					rule.Close();
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.Error("ChangeBindingStarter({0}): {1}", smtpinstance, ex);
				return false;
			}
		}

		/// <summary>The page at the URL, through the given proxy when one is given (proxy credentials when isProxyAuthEnabled).</summary>
		public string GetHtmlFromUrl(string url, bool isProxyAuthEnabled, string proxyUser, string proxyPassword, string proxyServer, int smtpPort)
		{
			using (WebClient client = new WebClient())
			{
				if (!string.IsNullOrEmpty(proxyServer))
				{
					WebProxy proxy = new WebProxy(proxyServer, smtpPort);
					if (isProxyAuthEnabled)
						proxy.Credentials = new NetworkCredential(proxyUser, proxyPassword);
					client.Proxy = proxy;
				}
				return client.DownloadString(url);
			}
		}

		/// <summary>The databases of an SQL Server (integrated security when no user is given).</summary>
		public ArrayList GetDatabases(string uid, string pw, string sqlsrv)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder { DataSource = sqlsrv, InitialCatalog = "master", ConnectTimeout = 15 };
			if (string.IsNullOrEmpty(uid))
				builder.IntegratedSecurity = true;
			else
			{
				builder.UserID = uid;
				builder.Password = pw;
			}
			ArrayList databases = new ArrayList();
			using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
			using (SqlCommand command = new SqlCommand("SELECT name FROM sys.databases ORDER BY name", connection))
			{
				connection.Open();
				using (SqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						databases.Add(reader.GetString(0));
				}
			}
			return databases;
		}

		#endregion

		#region switches

		/// <summary>Fills in whether the anti-spam scanning group is on (the anti-malware and content groups are rules the caller reads).</summary>
		public void GetScanningGroupsInfo(ref ScanningGroupsManagerObj scanningGroups)
		{
			if (scanningGroups == null)
				scanningGroups = new ScanningGroupsManagerObj();
			ScanningGroupsManagerObj stored = LoadSettings<ScanningGroupsManagerObj>(ScanningGroupsFile);
			scanningGroups.IsAntiSpamEnabled = stored == null || stored.IsAntiSpamEnabled;
		}

		public void SetScanningGroupsInfo(ScanningGroupsManagerObj scanningGroups)
		{
			if (scanningGroups == null)
				throw new ArgumentNullException("scanningGroups");
			SaveSettings(ScanningGroupsFile, new ScanningGroupsManagerObj { IsAntiSpamEnabled = scanningGroups.IsAntiSpamEnabled });
		}

		/// <summary>Switches reporting on or off in the reporting settings; raises the refresh counter that the reporting activity reloads on.</summary>
		public void SetReportingEnabled(bool enabled)
		{
			using (IConfiguration cfg = OpenConfiguration())
				cfg.Reporting.IsEnabled = enabled;
			AntiSpamWriteRefresh();
		}

		#endregion

		#region local domains and DKIM

		/// <summary>The local domains of the anti-spam configuration.</summary>
		public List<SharedSettingsDomainsObj> GetSharedSettingsDomainList()
		{
			List<SharedSettingsDomainsObj> domains = new List<SharedSettingsDomainsObj>();
			using (IConfiguration cfg = OpenConfiguration())
			{
				foreach (LocalDomain domain in cfg.LocalDomains)
					domains.Add(new SharedSettingsDomainsObj(domain.Domain, domain.Description) { Id = domain.Id });
			}
			return domains;
		}

		/// <summary>
		/// Stores the shared settings: administrator address and SMTP binding in the general rule,
		/// proxy in the global auto-update rule, local domains in the anti-spam configuration
		/// (new ones added, removed ones deleted; the malware configuration's copy, the general rule's LOCALDOMAIN
		/// list, is the page's to write), the anti-spam group switch.
		/// </summary>
		public void SetSharedSettingsInfo(SharedSettingsObj sharedSettings)
		{
			if (sharedSettings == null)
				throw new ArgumentNullException("sharedSettings");
			ConfigurationService rules = Rules;
			IRule general = rules.Read("Rule://general/<General>");
			try
			{
				general.SetValue(GENERAL.MANAGEREMAIL, sharedSettings.AdministratorEmail ?? string.Empty);
				if (sharedSettings.BindingInstance > 0)
					general.SetValue("SMTPSVCINSTANCE", sharedSettings.BindingInstance);
				rules.Write(general, false);
			}
			finally
			{
				general.Close();
			}
			IRule update = rules.Read("Rule://autoupdate/<global>");
			try
			{
				update.SetValue(AUTOUPDATE.PROXYENABLED, sharedSettings.IsEnableProxy);
				update.SetValue(AUTOUPDATE.PROXYSERVER, sharedSettings.ProxyServer ?? string.Empty);
				update.SetValue(AUTOUPDATE.PROXYPORT, sharedSettings.ProxyPort);
				update.SetValue(AUTOUPDATE.PROXYAUTHENABLED, sharedSettings.IsEnableProxyAuthentication);
				update.SetValue(AUTOUPDATE.PROXYUSER, EncryptProxyString(sharedSettings.ProxyUsername));
				if (sharedSettings.ProxyPassword != null)
					update.SetValue(AUTOUPDATE.PROXYPW, EncryptProxyString(sharedSettings.ProxyPassword));
				rules.Write(update, false);
			}
			finally
			{
				update.Close();
			}
			if (sharedSettings.SharedGroupsManager != null)
				SetScanningGroupsInfo(sharedSettings.SharedGroupsManager);
			if (sharedSettings.LocalDomains != null)
			{
				SaveLocalDomains(sharedSettings.LocalDomains);
				AntiSpamWriteRefresh(); // the plug-ins that keep the local domains (the reporting activity) reload them on it
			}
		}

		private static void SaveLocalDomains(List<SharedSettingsDomainsObj> wanted)
		{
			using (IConfiguration cfg = OpenConfiguration())
			{
				List<LocalDomain> present = new List<LocalDomain>(cfg.LocalDomains);
				foreach (LocalDomain domain in present)
				{
					if (!wanted.Exists(d => string.Equals(d.Domain, domain.Domain, StringComparison.OrdinalIgnoreCase)))
					{
						using (var command = cfg.GetAntispamConfDb().CreateCommand())
						{
							command.CommandText = "DELETE FROM [domain_list] WHERE [id] = ?";
							command.Parameters.AddWithValue("@p1", domain.Id);
							command.ExecuteNonQuery();
						}
					}
				}
				foreach (SharedSettingsDomainsObj domain in wanted)
				{
					if (!present.Exists(d => string.Equals(d.Domain, domain.Domain, StringComparison.OrdinalIgnoreCase)))
						((LocalDomainsSettings)cfg.LocalDomains).Add(domain.Domain, domain.Description, false);
				}
			}
		}

		/// <summary>Folder of the DKIM private key files (Data\DKIM of the product folder), made when missing.</summary>
		public string GetDKIMKeysFolder()
		{
			string folder = Path.Combine(ProductPath, "Data", "DKIM");
			Directory.CreateDirectory(folder);
			return folder;
		}

		public List<MELocalDomain> GetDomainDKIMSettings()
		{
			List<MELocalDomain> domains = new List<MELocalDomain>();
			using (IConfiguration cfg = OpenConfiguration())
			{
				foreach (LocalDomain domain in cfg.LocalDomains)
					domains.Add(ToMELocalDomain(domain));
			}
			return domains;
		}

		/// <summary>The DKIM settings of one local domain; null when there is no domain with the id.</summary>
		public MELocalDomain GetDomainDKIMSetting(int domainId)
		{
			return GetDomainDKIMSettings().Find(d => d.ID == domainId);
		}

		public void SetDomainDKIMSetting(MELocalDomain domainDKIM)
		{
			if (domainDKIM == null)
				throw new ArgumentNullException("domainDKIM");
			UpdateDomain(domainDKIM.ID,
				"[dkim_enabled] = ?, [dkim_private_key_store] = ?, [dkim_private_key_info] = ?, [dkim_certificate_name] = ?, [dkim_signature_ttl] = ?, " +
				"[dkim_headers_from] = ?, [dkim_headers_to] = ?, [dkim_headers_subject] = ?, [dkim_headers_date] = ?, [dkim_headers_message_id] = ?",
				domainDKIM.DkimEnabled, domainDKIM.DkimPrivateKeyStore ?? string.Empty, domainDKIM.DkimPrivateKeyInfo ?? string.Empty,
				domainDKIM.DkimCertificateName ?? string.Empty, domainDKIM.DkimSignatureTtl > 0 ? domainDKIM.DkimSignatureTtl : 604800,
				domainDKIM.DkimHeadersFrom, domainDKIM.DkimHeadersTo, domainDKIM.DkimHeadersSubject, domainDKIM.DkimHeadersDate, domainDKIM.DkimHeadersMessageId);
		}

		public void SetDomainDKIMEnabled(int domainId, bool enable)
		{
			UpdateDomain(domainId, "[dkim_enabled] = ?", enable);
		}

		private static void UpdateDomain(int domainId, string assignments, params object[] values)
		{
			using (IConfiguration cfg = OpenConfiguration())
			using (var command = cfg.GetAntispamConfDb().CreateCommand())
			{
				command.CommandText = "UPDATE [domain_list] SET " + assignments + " WHERE [id] = ?";
				for (int i = 0; i < values.Length; i++)
					command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
				command.Parameters.AddWithValue("@p" + (values.Length + 1), domainId);
				if (command.ExecuteNonQuery() == 0)
					throw new ArgumentException("No local domain with id " + domainId, "domainId");
			}
		}

		private static MELocalDomain ToMELocalDomain(LocalDomain domain)
		{
			return new MELocalDomain
			{
				ID = domain.Id,
				Entry = domain.Domain,
				Description = domain.Description,
				DkimEnabled = domain.DkimEnabled,
				DkimPrivateKeyStore = domain.DkimPrivateKeyStore,
				DkimPrivateKeyInfo = domain.DkimPrivateKeyInfo,
				DkimCertificateName = domain.DkimCertificateName,
				DkimSignatureTtl = domain.DkimSignatureTtl,
				DkimHeadersFrom = domain.DkimHeadersFrom,
				DkimHeadersTo = domain.DkimHeadersTo,
				DkimHeadersSubject = domain.DkimHeadersSubject,
				DkimHeadersDate = domain.DkimHeadersDate,
				DkimHeadersMessageId = domain.DkimHeadersMessageId
			};
		}

		#endregion

		#region quarantine and log files

		/// <summary>The anti-malware quarantine store (app setting QuarStorePath, else QuarStoreFB in the product folder), as the store server uses it.</summary>
		public string GetMSECQuarantineStorePath()
		{
			return ConfigurationManager.AppSettings["QuarStorePath"] ?? Path.Combine(ProductPath, "QuarStoreFB");
		}

		public QuarantineSettingsObj SelectFromQuarantine()
		{
			return GetQuarantineSettings();
		}

		/// <summary>Makes an empty log file in the product's Logs folder; false when the name is not a plain file name or the file exists.</summary>
		public bool CreateNewLogFile(string fName)
		{
			if (string.IsNullOrWhiteSpace(fName) || fName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || fName.Trim('.').Length == 0)
				return false;
			string folder = Path.Combine(ProductPath, "Logs");
			string path = Path.Combine(folder, fName);
			if (File.Exists(path))
				return false;
			Directory.CreateDirectory(folder);
			File.Create(path).Dispose();
			return true;
		}

		#endregion
	}
}
