using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MEC.RegCountRemoting;
using Microsoft.Win32;

namespace MEC.Configuration
{
	/// <summary>
	/// Licence state as the licence component (Regcount) reports it, the vendor's web addresses,
	/// the call home, the release check, the engine update states and the engine information.
	/// </summary>
	public partial class RemotingHelper
	{
		/// <summary>Days before the end of an evaluation from which it is reported as about to expire.</summary>
		private const int B_AboutToExpireDays = 5;
		private const string B_CouldNotRetrieveEngineInfo = "Could not retrieve engine information";

		/// <summary>When each anti-spam database was last updated through this helper.</summary>
		private static readonly Dictionary<string, DateTime> B_lastUpdate = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

		#region licence

		/// <summary>The licence key (general rule, SERIAL).</summary>
		public string GetLicenseKey()
		{
			ConfigurationService rules = Rules;
			IRule rule = rules.Read("Rule://general/<General>");
			try
			{
				return Convert.ToString(rule.GetValue(GENERAL.SERIAL)).Trim();
			}
			finally
			{
				rule.Close();
			}
		}

		/// <summary>The licence component for the key; the installed key when key is null.</summary>
		private static Regcount B_Regcount(string key)
		{
			return key == null ? new Regcount() : new Regcount(key);
		}

		/// <summary>State of the licence as the component reports it.</summary>
		private static EngineLicenseStatus B_Status(Regcount rc)
		{
			if (rc.IsEvaluation)
				return rc.IsEvalExpired ? EngineLicenseStatus.EvaluationExpired : EngineLicenseStatus.Evaluation;
			if (!rc.IsLicKeyValid)
				return EngineLicenseStatus.NotLicensed;
			return rc.IsGracePeriodExpired && rc.IsAboveUserLimit ? EngineLicenseStatus.Expired : EngineLicenseStatus.Licensed;
		}

		/// <summary>
		/// The kind of licence a key gives: none when the component refuses it, Evaluation for an
		/// evaluation key, else the full product (the component reports no edition).
		/// </summary>
		public LicenseType GetLicenseType(string licenseKey)
		{
			if (string.IsNullOrWhiteSpace(licenseKey))
				return LicenseType.none;
			try
			{
				using (Regcount rc = B_Regcount(licenseKey.Trim()))
				{
					if (rc.IsEvaluation)
						return LicenseType.Evaluation;
					return rc.IsLicKeyValid ? LicenseType.Full : LicenseType.none;
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetLicenseType: {0}", ex.Message);
				return LicenseType.none;
			}
		}

		/// <summary>What the licence page shows; the engines are reported as not licensed when the licence component cannot be asked.</summary>
		public LicensingPageObj GetLicensePageInfo()
		{
			LicensingPageObj info = new LicensingPageObj();
			try
			{
				info.LicenseKey = GetLicenseKey();
			}
			catch (Exception ex)
			{
				Log.Error("GetLicensePageInfo: licence key - {0}", ex.Message);
				info.LicenseKey = string.Empty;
			}
			info.BuyAddress = B_TryAddress(GetBuyWebAddress);
			info.EvaluationAddress = B_TryAddress(GetEvalExtendWebAddressPath);
			info.LicenseType = GetLicenseType(info.LicenseKey);
			try
			{
				using (Regcount rc = B_Regcount(info.LicenseKey.Length > 0 ? info.LicenseKey : null))
				{
					EngineLicenseStatus status = B_Status(rc);
					int daysLeft;
					rc.EvalExpiredNotification(out daysLeft);
					DateTime evalEnd = rc.InstallTime.AddDays(rc.EvaluationPeriod);
					info.AntiSpamStatus = info.EmailSecurityStatus = status;
					info.AntiSpamEvalDate = info.EmailSecurityEvalDate = evalEnd;
					info.AntiSpamEvaluationDays = info.EmailSecurityEvaluationDays = rc.EvaluationPeriod;
					info.AntiSpamEvaluationDaysLeft = info.EmailSecurityEvaluationDaysLeft = Math.Max(daysLeft, 0);
					info.NumberOfLicensedUsers = rc.LicensedUsers;
					info.NumberOfCurrentUsers = rc.LastCountedUsers;
					info.IsNumberOfUsersExceeded = rc.IsAboveUserLimit;
					info.IsGracePeriodExpired = rc.IsGracePeriodExpired;
					info.GracePeriodExpiryDate = rc.InstallTime.AddDays(rc.GracePeriodDays);
					info.IsNotForRetail = rc.IsFlagSet(Regcount.E_NOT_FOR_RESALE);
					info.IsWholeProductEvaluation = rc.IsEvaluation && !rc.IsFlagSet(Regcount.E_PARTIAL_EVALUATION);
					int extendedDaysLeft;
					info.IsWholeProductEvaluationExtended = info.IsWholeProductEvaluation && !rc.IsExtendedEvalExpired(out extendedDaysLeft);
					info.IsSubscribed = status == EngineLicenseStatus.Licensed;
					info.IsShowNagware = status != EngineLicenseStatus.Licensed;
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetLicensePageInfo: {0}", ex.Message);
				info.AntiSpamStatus = info.EmailSecurityStatus = EngineLicenseStatus.ErrLic;
				info.IsShowNagware = true;
			}
			return info;
		}

		private static string B_TryAddress(Func<string> address)
		{
			try
			{
				return address();
			}
			catch (Exception ex)
			{
				Log.Error("Web address: {0}", ex.Message);
				return string.Empty;
			}
		}

		/// <summary>The licence flags the web pages warn about.</summary>
		public LicensingObj GetLicenseWarnings()
		{
			LicensingObj lic = new LicensingObj();
			try
			{
				lic.LicenseKey = GetLicenseKey();
			}
			catch (Exception ex)
			{
				Log.Error("GetLicenseWarnings: licence key - {0}", ex.Message);
				lic.LicenseKey = string.Empty;
			}
			try
			{
				using (Regcount rc = B_Regcount(lic.LicenseKey.Length > 0 ? lic.LicenseKey : null))
				{
					int daysLeft;
					rc.EvalExpiredNotification(out daysLeft);
					lic.IsLicenseValidKey = rc.IsLicKeyValid;
					lic.IsLicenseEvaluation = rc.IsEvaluation;
					lic.IsLicenseEvaluationExpired = rc.IsEvaluation && rc.IsEvalExpired;
					lic.EvaluationDaysLeft = Math.Max(daysLeft, 0);
					lic.IsAboutToExpire = rc.IsEvaluation && !rc.IsEvalExpired && daysLeft <= B_AboutToExpireDays;
					lic.IsLicenseEngineEnabled = B_IsUsable(B_Status(rc));
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetLicenseWarnings: {0}", ex.Message);
			}
			return lic;
		}

		/// <summary>Whether an engine may run under the licence state: licensed, or in an evaluation that has not expired.</summary>
		private static bool B_IsUsable(EngineLicenseStatus status)
		{
			return status == EngineLicenseStatus.Licensed || status == EngineLicenseStatus.Evaluation;
		}

		private static bool B_LicenceUsable()
		{
			try
			{
				using (Regcount rc = B_Regcount(null))
					return B_IsUsable(B_Status(rc));
			}
			catch (Exception ex)
			{
				Log.Error("Licence check: {0}", ex.Message);
				return false;
			}
		}

		public bool IsAntiPhishingAndSpamRazerLicensed()
		{
			return B_LicenceUsable();
		}

		public bool BitDefenderEnabled()
		{
			return B_LicenceUsable();
		}

		/// <summary>Whether Exchange's virus scanning interface has another vendor's library registered (not the product's AntiSpamHook/vespa).</summary>
		public bool IsThirdPartyVSAPIDLLRegistered()
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\MSExchangeIS\VirusScan"))
				{
					if (key == null)
						return false;
					string library = Convert.ToString(key.GetValue("Library"));
					if (string.IsNullOrWhiteSpace(library))
						return false;
					string name = System.IO.Path.GetFileNameWithoutExtension(library);
					return name.IndexOf("vespa", StringComparison.OrdinalIgnoreCase) < 0
						&& name.IndexOf("AntiSpamHook", StringComparison.OrdinalIgnoreCase) < 0;
				}
			}
			catch (Exception ex)
			{
				Log.Error("IsThirdPartyVSAPIDLLRegistered: {0}", ex.Message);
				return false;
			}
		}

		#endregion

		#region vendor addresses, call home, release check

		/// <summary>The vendor's shop (Rule://WEBSITES/ECOM, URL).</summary>
		public string GetBuyWebAddress()
		{
			return B_RuleString("Rule://WEBSITES/ECOM", "URL");
		}

		/// <summary>Where an evaluation is extended (Rule://WEBSITES/EVALEXTEND, URL).</summary>
		public string GetEvalExtendWebAddressPath()
		{
			return B_RuleString("Rule://WEBSITES/EVALEXTEND", "URL");
		}

		/// <summary>The vendor's service check page on the update servers.</summary>
		public string GetCallHomeWebAddress()
		{
			string servers = GetServerConstant("MEUPDATE_SRVS");
			if (string.IsNullOrEmpty(servers))
				return string.Empty;
			return servers.TrimEnd('/') + "/update/servicecheck.php";
		}

		/// <summary>A rule of the registry rules database, as the product's other parts read these: the key
		/// &lt;usekey&gt;\&lt;type&gt;\&lt;id&gt; below HKLM that the installer (./setup.sh) writes, its value of the field.</summary>
		private static string B_RuleString(string ruleId, string field)
		{
			return Convert.ToString(C_RegistryValue("usekey", ruleId.Substring("Rule://".Length).Replace('/', '\\'), field));
		}

		public void callHome(int checktype)
		{
			callHome(checktype, string.Empty);
		}

		/// <summary>Tells the vendor's service check page about the installation (check type, value, key, evaluation state, install id).</summary>
		public void callHome(int checktype, string valueX)
		{
			try
			{
				string address = GetCallHomeWebAddress();
				if (address.Length == 0)
				{
					Log.Warn("callHome({0}): no call home address", checktype);
					return;
				}
				LicensingObj lic = GetLicenseWarnings();
				string url = string.Format(CultureInfo.InvariantCulture,
					"{0}?prodcode={1}&checktype={2}&langid={3}&value={4}&eval={5}&evaldays={6}&key={7}&installid={8}",
					address, "ME2014R2", checktype, CultureInfo.CurrentUICulture.LCID, Uri.EscapeDataString(valueX ?? string.Empty),
					lic.IsLicenseEvaluation ? 1 : 0, (int)lic.EvaluationDaysLeft,
					Uri.EscapeDataString(string.IsNullOrEmpty(lic.LicenseKey) ? "None" : lic.LicenseKey), GetInstallationGuid());
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "GET";
				request.Proxy = WebRequest.DefaultWebProxy;
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if (response.StatusCode != HttpStatusCode.OK)
						Log.Warn("callHome({0}): {1}", checktype, response.StatusCode);
				}
			}
			catch (Exception ex)
			{
				Log.Error("callHome({0}): {1}", checktype, ex.Message);
			}
		}

		/// <summary>
		/// Asks the vendor's release list (the update servers' releases.xml: Release elements with
		/// Name, Version, Build, KB, URL) for a build newer than this one: 1 newer build (kept for
		/// GlobalLatestVersion), 0 none, -1 the list could not be read.
		/// </summary>
		public int CheckNewBuild()
		{
			try
			{
				string servers = GetServerConstant("MEUPDATE_SRVS");
				if (string.IsNullOrEmpty(servers))
					return -1;
				string xml;
				using (WebClient client = new WebClient())
				{
					client.Proxy = WebRequest.DefaultWebProxy;
					xml = client.DownloadString(servers.TrimEnd('/') + "/update/releases.xml");
				}
				Release latest = null;
				foreach (XElement element in XDocument.Parse(xml).Descendants("Release"))
				{
					Release release = new Release
					{
						Name = (string)element.Element("Name"),
						Version = new Version((string)element.Element("Version") ?? "0.0"),
						Build = (int?)element.Element("Build") ?? 0,
						KB = (string)element.Element("KB"),
						URL = (string)element.Element("URL")
					};
					if (latest == null || release.Build > latest.Build)
						latest = release;
				}
				int currentBuild = Assembly.GetExecutingAssembly().GetName().Version.Build;
				bool isNew = latest != null && latest.Build > currentBuild;
				A_SetLatestRelease(latest, isNew);
				return isNew ? 1 : 0;
			}
			catch (Exception ex)
			{
				Log.Error("CheckNewBuild: {0}", ex.Message);
				return -1;
			}
		}

		#endregion

		#region engine updates

		/// <summary>State of the anti-virus engines' updates (Rule://autoupdate/AVX, Avira, sophos).</summary>
		public List<EngineUpdatesObj> GetVSEngineUpdates()
		{
			LicensingStatus license = B_LicensingStatus();
			List<EngineUpdatesObj> updates = new List<EngineUpdatesObj>();
			ConfigurationService rules = Rules;
			foreach (KeyValuePair<string, EngineEnum> engine in new Dictionary<string, EngineEnum> { { "AVX", EngineEnum.UWD }, { "Avira", EngineEnum.EWD }, { "sophos", EngineEnum.UPDATE_SOPHOS_DB } })
			{
				IRule rule = rules.Read("Rule://autoupdate/" + engine.Key);
				try
				{
					EngineUpdatesObj update = new EngineUpdatesObj { Engine = engine.Value, License = license };
					update.IsEnabled = Convert.ToBoolean(rule.GetValue(AUTOUPDATE.ENABLERULE));
					update.Status = GetVSEngineUpdates(Convert.ToString(rule.GetValue(AUTOUPDATE.COMPONENTID)));
					DateTime last;
					if (DateTime.TryParse(Convert.ToString(rule.GetValue("LASTUPDATE")), out last))
						update.LastUpdate = last;
					updates.Add(update);
				}
				finally
				{
					rule.Close();
				}
			}
			return updates;
		}

		/// <summary>State of the anti-spam database updates (SpamRazer, anti-phishing, Bayesian).</summary>
		public List<EngineUpdatesObj> GetASEngineUpdates()
		{
			LicensingStatus license = B_LicensingStatus();
			List<EngineUpdatesObj> updates = new List<EngineUpdatesObj>();
			foreach (KeyValuePair<string, EngineEnum> engine in new Dictionary<string, EngineEnum> { { "spamscore", EngineEnum.UPDATE_AS_BW }, { "auantiphish2", EngineEnum.UPDATE_CS_WD_DB }, { "bayesian", EngineEnum.UPDATE_CS_BODY } })
			{
				EngineUpdatesObj update = new EngineUpdatesObj { Engine = engine.Value, License = license, IsEnabled = true };
				update.Status = GetVSEngineUpdates(engine.Key);
				lock (B_lastUpdate)
				{
					DateTime last;
					if (B_lastUpdate.TryGetValue(engine.Key, out last))
						update.LastUpdate = last;
				}
				updates.Add(update);
			}
			return updates;
		}

		private static LicensingStatus B_LicensingStatus()
		{
			try
			{
				using (Regcount rc = B_Regcount(null))
				{
					switch (B_Status(rc))
					{
						case EngineLicenseStatus.Licensed: return LicensingStatus.Licensed;
						case EngineLicenseStatus.Evaluation: return LicensingStatus.EvaluationLicense;
						case EngineLicenseStatus.EvaluationExpired: return LicensingStatus.EvaluationExpired;
						default: return LicensingStatus.NotLicensed;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Licence state: {0}", ex.Message);
				return LicensingStatus.NotLicensed;
			}
		}

		public void UpdateSpamRazer()
		{
			B_UpdateAntispam("spamscore");
		}

		public void UpdatePhishing()
		{
			B_UpdateAntispam("auantiphish2");
		}

		public void UpdateBayesian()
		{
			B_UpdateAntispam("bayesian");
		}

		/// <summary>Updates an anti-spam database (auto-update profile) now through the auto-update driver; not without a usable licence.</summary>
		private void B_UpdateAntispam(string profile)
		{
			if (!B_LicenceUsable())
			{
				Log.Warn("Update of {0} skipped: not licensed", profile);
				return;
			}
			if (UpdateComponent(profile) == 0)
			{
				lock (B_lastUpdate)
					B_lastUpdate[profile] = DateTime.Now;
			}
		}

		/// <summary>
		/// Information on a virus scanning engine as VIRENGINE/DISPLAYINFO XML (name, entries): its
		/// plug-in (Rule://vse_plugins/plugins) and its updater (Rule://autoupdate/&lt;engine&gt;);
		/// the fixed text "Could not retrieve engine information" when the engine is not known.
		/// </summary>
		public string GetEngineInfo(string engineID, object csObj)
		{
			if (string.IsNullOrEmpty(engineID))
				return B_CouldNotRetrieveEngineInfo;
			IRuleDb rules = csObj as IRuleDb ?? Rules;
			try
			{
				string pluginName = null, pluginDll = null;
				IRule plugins = rules.Read("Rule://vse_plugins/plugins");
				try
				{
					IRuleValueList list = plugins.GetValueEx(VSE_PLUGINS.VSE_PLUGIN);
					for (int i = 0; i < list.Count; i++)
					{
						if (string.Equals(Convert.ToString(list.GetValue(VSE_PLUGINS.VSE_PLUGIN_PLUGINRULEID, i)), "Rule://virusscan/" + engineID, StringComparison.OrdinalIgnoreCase))
						{
							pluginName = Convert.ToString(list.GetValue(VSE_PLUGINS.VSE_PLUGIN_PLUGINNAME, i));
							pluginDll = Convert.ToString(list.GetValue(VSE_PLUGINS.VSE_PLUGIN_PLUGINDLL, i));
							break;
						}
					}
				}
				finally
				{
					plugins.Close();
				}
				if (pluginName == null)
					return B_CouldNotRetrieveEngineInfo;

				StringBuilder sb = new StringBuilder();
				using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
				{
					writer.WriteStartElement("VIRENGINE");
					writer.WriteStartElement("DISPLAYINFO");
					writer.WriteAttributeString("name", pluginName);
					B_WriteEntry(writer, "Plug-in", pluginDll);
					try
					{
						IRule update = rules.Read("Rule://autoupdate/" + engineID);
						try
						{
							B_WriteEntry(writer, "Component", Convert.ToString(update.GetValue(AUTOUPDATE.COMPONENTID)));
							B_WriteEntry(writer, "Last update", Convert.ToString(update.GetValue("LASTUPDATE")));
						}
						finally
						{
							update.Close();
						}
					}
					catch (Exception ex)
					{
						Log.Info("GetEngineInfo({0}): no updater - {1}", engineID, ex.Message);
					}
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				return sb.ToString();
			}
			catch (Exception ex)
			{
				Log.Error("GetEngineInfo({0}): {1}", engineID, ex.Message);
				return B_CouldNotRetrieveEngineInfo;
			}
		}

		private static void B_WriteEntry(XmlWriter writer, string name, string value)
		{
			writer.WriteStartElement("ENTRY");
			writer.WriteAttributeString("name", name);
			writer.WriteString(value ?? string.Empty);
			writer.WriteEndElement();
		}

		#endregion
	}
}
