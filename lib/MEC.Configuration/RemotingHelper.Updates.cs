using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MEC.RegCountRemoting;
using AdvancedRules = MEC.Configuration.Base.AdvancedEmailSecurityRules;
using AntiVirusRules = MEC.Configuration.Base.AntiVirusRules;

namespace MEC.Configuration
{
	/// <summary>
	/// Scanning engines: their settings as rules (Rule://virusscan/&lt;engine&gt;, Rule://vse/vse,
	/// Rule://sed/sed, Rule://autoupdate/&lt;updater&gt;, the fields the configuration pages and
	/// the engines read), running an engine update through the auto-update driver and the update
	/// status of each engine, licence key checks, and the product's centralized constants.
	/// </summary>
	public partial class RemotingHelper
	{
		[DllImport("landetroCentralizedVarManager.dll", CharSet = CharSet.Ansi, EntryPoint = "GetCentralizedConstant")]
		[return: MarshalAs(UnmanagedType.BStr)]
		private static extern string GetCentralizedConstant([MarshalAs(UnmanagedType.BStr)] string name);

		/// <summary>Update status of each engine (component id) updated through this helper.</summary>
		private static readonly Dictionary<string, UpdateStatusMessage> _updateStatus = new Dictionary<string, UpdateStatusMessage>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Runs an update of the engine now through the auto-update driver; 0 when it succeeded.</summary>
		public int UpdateComponent(string compstr)
		{
			if (string.IsNullOrEmpty(compstr))
				return -1;
			SetUpdateStatus(compstr, UpdateStatusMessage.Updating);
			int result = -1;
			try
			{
				Type driverType = Type.GetType("MEC.AutoUpdate.AuDriver, MEC.AutoUpdate.AuDriver", false, true);
				if (driverType == null)
					throw new InvalidOperationException("The auto-update driver (MEC.AutoUpdate.AuDriver) is not installed.");
				object driver = new MEC.RemotingActivator().GetObject(driverType);
				MethodInfo update = driverType.GetMethod("UpdateComponent", new[] { typeof(string) });
				result = Convert.ToInt32(update.Invoke(driver, new object[] { compstr }));
			}
			catch (Exception ex)
			{
				Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
				Log.Error("UpdateComponent({0}): {1}", compstr, inner.Message);
			}
			SetUpdateStatus(compstr, result == 0 ? UpdateStatusMessage.IdleLastUpdateSucceeded : UpdateStatusMessage.IdleLastUpdateFailed);
			return result;
		}

		/// <summary>
		/// Update of the engine; force asks the driver for a full update (its corruption flag file
		/// %TEMP%\ME_AV_CORRUPT_&lt;engine&gt;.flag, which its next pass acts on) before the update runs.
		/// </summary>
		public int UpdateComponent(string compstr, string basename, bool force)
		{
			if (string.IsNullOrEmpty(compstr))
				return -1;
			if (force)
			{
				try
				{
					File.WriteAllText(Path.Combine(Path.GetTempPath(), string.Format("ME_AV_CORRUPT_{0}.flag", compstr)), basename ?? string.Empty);
					Log.Info("UpdateComponent({0}, {1}): full update requested", compstr, basename);
				}
				catch (Exception ex)
				{
					Log.Error("UpdateComponent({0}): full update flag - {1}", compstr, ex.Message);
				}
			}
			return UpdateComponent(compstr);
		}

		/// <summary>Update status of an engine; Idle when no update ran through this helper.</summary>
		public UpdateStatusMessage GetVSEngineUpdates(string key)
		{
			lock (_updateStatus)
			{
				UpdateStatusMessage status;
				if (key != null && _updateStatus.TryGetValue(key, out status))
					return status;
				return UpdateStatusMessage.Idle;
			}
		}

		private static void SetUpdateStatus(string key, UpdateStatusMessage status)
		{
			lock (_updateStatus)
			{
				_updateStatus[key] = status;
			}
		}

		/// <summary>Whether the licence component accepts the key.</summary>
		public bool ValidateKey(string key)
		{
			if (string.IsNullOrEmpty(key) || key.Trim().Length == 0)
				return false;
			try
			{
				using (Regcount rc = new Regcount(key.Trim()))
				{
					return rc.IsLicKeyValid;
				}
			}
			catch (Exception ex)
			{
				Log.Error("ValidateKey: {0}", ex.Message);
				return false;
			}
		}

		/// <summary>A constant of the product's centralized variables (update servers and the like); empty when unavailable.</summary>
		public string GetServerConstant(string constantName)
		{
			if (string.IsNullOrEmpty(constantName))
				return string.Empty;
			try
			{
				return (GetCentralizedConstant(constantName) ?? string.Empty).Trim();
			}
			catch (Exception ex)
			{
				Log.Error("GetServerConstant({0}): {1}", constantName, ex.Message);
				return string.Empty;
			}
		}

		/// <summary>Settings of one virus scanning engine and of its updater.</summary>
		public void SetVirusScan(AntiVirusRules.VirusScan virusScan)
		{
			if (virusScan == null || string.IsNullOrEmpty(virusScan.ID))
				throw new ArgumentException("The engine id is missing.", "virusScan");
			WriteRule("Rule://virusscan/" + virusScan.ID, rule =>
			{
				rule.SetValue("ENABLERULE", virusScan.EnableRule);
				rule.SetValue("WORDMACRO", virusScan.CheckMacros);
				rule.SetValue("SCANINTERNAL", virusScan.ScanInternal);
				rule.SetValue("SCANIN", virusScan.ScanInbound);
				rule.SetValue("SCANOUT", virusScan.ScanOutbound);
				rule.SetValue("ENABLECLOUD", virusScan.EnableCloud);
				rule.SetValue("AUTOSANITIZE", virusScan.AutoSanitize);
				rule.SetValue("NOTIFYMANAGER", virusScan.NotifyManager);
				rule.SetValue("NOTIFYUSER", virusScan.NotifyUser);
				rule.SetValue("LOG", virusScan.Log);
				rule.SetValue("LOGFILE", virusScan.LogFile ?? string.Empty);
				rule.SetValue("ACTIONTYPE", virusScan.ActionType);
			});
			WriteAutoUpdate(virusScan.AutoUpdate);
		}

		/// <summary>Settings of the engine list as a whole (Rule://vse/vse).</summary>
		public void SetVirusScanList(AntiVirusRules.VirusScanList virusScanList)
		{
			if (virusScanList == null)
				throw new ArgumentNullException("virusScanList");
			WriteRule("Rule://vse/vse", rule =>
			{
				rule.SetValue("ENABLED", virusScanList.Enabled);
				rule.SetValue("STOPSCANENGINE", virusScanList.StopScanEngine);
				rule.SetValue("SCANTHRESHOLD", virusScanList.ScanThreshold);
			});
		}

		/// <summary>
		/// The engines' order (PLUGININDEX of Rule://vse_plugins/plugins) was changed: raises the
		/// rule database's update number so that the scanning engines reload it.
		/// </summary>
		public void SetVirusScanListPriority()
		{
			Rules.TriggerUSNUpdate();
			Log.Info("SetVirusScanListPriority: engine priorities reloaded");
		}

		/// <summary>Settings of the trojan and executable scanner (Rule://sed/sed) and of its updater.</summary>
		public void SetTrojan(AdvancedRules.Trojan trojan)
		{
			if (trojan == null)
				throw new ArgumentNullException("trojan");
			WriteRule("Rule://sed/sed", rule =>
			{
				rule.SetValue("SCANOUTBOUND", trojan.ScanOutbound);
				rule.SetValue("SCANINBOUND", trojan.ScanInbound);
				rule.SetValue("ENABLERULE", trojan.EnableRule);
				rule.SetValue("SECURITYLEVEL", trojan.SecurityLevel);
				rule.SetValue("NOTIFYUSER", trojan.NotifyUser);
				rule.SetValue("NOTIFYMANAGER", trojan.NotifyManager);
				rule.SetValue("LOG", trojan.Log);
				rule.SetValue("LOGFILE", trojan.LogFile ?? string.Empty);
			});
			if (trojan.AutoUpdate != null && string.IsNullOrEmpty(trojan.AutoUpdate.ID))
				trojan.AutoUpdate.ID = "SED";
			WriteAutoUpdate(trojan.AutoUpdate);
		}

		/// <summary>
		/// Email exploit engine settings. The settings object carries no values in this code, so
		/// there is nothing to write; the call is checked and logged.
		/// </summary>
		public void SetEmailExploitConfiguration(AdvancedRules.EmailExploitConfiguration emailExploitConfiguration)
		{
			if (emailExploitConfiguration == null)
				throw new ArgumentNullException("emailExploitConfiguration");
			Log.Info("SetEmailExploitConfiguration: no settings carried");
		}

		/// <summary>Email exploit list. The list items carry no values in this code; the call is checked and logged.</summary>
		public void AddEmailExploitList(List<AdvancedRules.EmailExploitListItem> emailExploitList)
		{
			if (emailExploitList == null)
				throw new ArgumentNullException("emailExploitList");
			Log.Info("AddEmailExploitList: {0} items, no values carried", emailExploitList.Count);
		}

		private static void WriteAutoUpdate(AutoUpdate autoUpdate)
		{
			if (autoUpdate == null || string.IsNullOrEmpty(autoUpdate.ID))
				return;
			WriteRule("Rule://autoupdate/" + autoUpdate.ID, rule =>
			{
				rule.SetValue("ENABLERULE", autoUpdate.EnableRule);
				rule.SetValue("INTERVAL", autoUpdate.Interval);
				rule.SetValue("ENABLENOTIFYONSUCCESS", autoUpdate.EnableNotifyOnSuccess);
				if (autoUpdate.EnableRule)
					rule.SetValue("CHECKUPDATES", autoUpdate.CheckUpdates);
			});
		}

		/// <summary>Reads a rule, changes it, writes and closes it.</summary>
		private static void WriteRule(string ruleId, Action<IRule> change)
		{
			ConfigurationService rules = Rules;
			IRule rule = rules.Read(ruleId);
			try
			{
				change(rule);
				rules.Write(rule, false);
			}
			finally
			{
				rule.Close();
			}
		}
	}
}
