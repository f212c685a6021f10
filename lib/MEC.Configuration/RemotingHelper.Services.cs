using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using Microsoft.Win32;

namespace MEC.Configuration
{
	/// <summary>
	/// Windows services of the product and of the SMTP host (IIS admin and the services that depend
	/// on it), the event sinks bound in the IIS SMTP metabase, and the product's own SMTP relay
	/// (smtprelay.exe with smtprelay.ini in the product's smtprelay folder).
	/// </summary>
	public partial class RemotingHelper
	{
		/// <summary>Services shown on the dashboard: the product's services by their service names.</summary>
		private static readonly string[] ProductServices = { "gfimesbackend", "gfiscans", "gfimesavupdate", "gfimesqashost", "gfiscanm", "listserv", "gfiasmsecatt", "gfimesattendant", "gfipop2exch" };

		private const string SmtpHostService = "iisadmin";

		/// <summary>
		/// Starts again the SMTP host and the services that were stopped with it, in the reverse
		/// order of stopping (as StopSmtpService returned them).
		/// </summary>
		public void StartSmtpService(ArrayList stoppedDependencies)
		{
			List<string> order = new List<string>();
			order.Add(SmtpHostService);
			if (stoppedDependencies != null)
			{
				for (int i = stoppedDependencies.Count - 1; i >= 0; i--)
				{
					string name = Convert.ToString(stoppedDependencies[i]);
					if (!string.IsNullOrEmpty(name) && !order.Contains(name, StringComparer.OrdinalIgnoreCase))
						order.Add(name);
				}
			}

			foreach (string name in order)
			{
				try
				{
					using (ServiceController sc = new ServiceController(name))
					{
						if (sc.Status != ServiceControllerStatus.Running && sc.Status != ServiceControllerStatus.StartPending)
							sc.Start();
						sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
					}
					Log.Info("StartSmtpService: {0} started", name);
				}
				catch (Exception ex)
				{
					Log.Error("StartSmtpService: {0} - {1}", name, ex.Message);
				}
			}
		}

		/// <summary>
		/// Stops the services that depend on the SMTP host, then the host; returns the names of the
		/// dependants that were running and got stopped, in stopping order.
		/// </summary>
		public ArrayList StopSmtpService()
		{
			ArrayList stopped = new ArrayList();
			try
			{
				using (ServiceController host = new ServiceController(SmtpHostService))
				{
					foreach (ServiceController dep in host.DependentServices)
					{
						using (dep)
						{
							if (dep.Status == ServiceControllerStatus.Stopped)
								continue;
							dep.Stop();
							dep.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
							stopped.Add(dep.ServiceName);
						}
					}
					if (host.Status != ServiceControllerStatus.Stopped)
					{
						host.Stop();
						host.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("StopSmtpService: {0}", ex.Message);
			}
			return stopped;
		}

		/// <summary>State of each of the product's services that is installed on this machine.</summary>
		public List<ServiceStatus> LoadServiceStatuses()
		{
			List<ServiceStatus> result = new List<ServiceStatus>();
			ServiceController[] services;
			try
			{
				services = ServiceController.GetServices();
			}
			catch (Exception ex)
			{
				Log.Error("LoadServiceStatuses: {0}", ex.Message);
				return result;
			}

			foreach (ServiceController sc in services)
			{
				using (sc)
				{
					if (!ProductServices.Contains(sc.ServiceName, StringComparer.OrdinalIgnoreCase))
						continue;
					try
					{
						result.Add(new ServiceStatus(sc.DisplayName, sc.Status.ToString(), sc.ServiceName));
					}
					catch (Exception ex)
					{
						Log.Error("LoadServiceStatuses: {0} - {1}", sc.ServiceName, ex.Message);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Removes one event sink binding from the SMTP service's metabase with the system's
		/// smtpreg.vbs tool (cscript). False when the tool is missing or fails.
		/// </summary>
		public bool UnRegisterSinkId(string id, string eventguid, string bindingguid)
		{
			if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(eventguid) || string.IsNullOrEmpty(bindingguid))
				return false;
			return RunSmtpRegCatchingAll(string.Format("/remove {0} \"{1}\" {2}", id, eventguid, bindingguid));
		}

		/// <summary>
		/// Removes the product's event sinks (the rules of type smtpsinks: EVENTGUID, BINDINGGUID)
		/// from every SMTP virtual server of the IIS metabase.
		/// </summary>
		public bool UnregisterSinks()
		{
			List<string> instances = new List<string>();
			try
			{
				using (DirectoryEntry smtpSvc = new DirectoryEntry("IIS://localhost/SMTPSVC"))
				{
					foreach (DirectoryEntry child in smtpSvc.Children)
					{
						using (child)
						{
							if (child.SchemaClassName == "IIsSmtpServer")
								instances.Add(child.Name);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("UnregisterSinks: SMTP virtual servers - {0}", ex.Message);
				return false;
			}

			bool ok = true;
			IEnumRules sinks = Rules.EnumRules("", "smtpsinks");
			try
			{
				while (sinks.MoveNext())
				{
					IRule sink = sinks.CurrentRule;
					string eventGuid = Convert.ToString(sink.GetValue("EVENTGUID"));
					string bindingGuid = Convert.ToString(sink.GetValue("BINDINGGUID"));
					sink.Close();
					foreach (string instance in instances)
						ok &= UnRegisterSinkId(instance, eventGuid, bindingGuid);
				}
			}
			finally
			{
				sinks.Close();
			}
			return ok;
		}

		private static bool RunSmtpRegCatchingAll(string arguments)
		{
			try
			{
				string script = Path.Combine(ProductPath, "smtpreg.vbs");
				if (!File.Exists(script))
				{
					Log.Error("Sink registration tool not found: {0}", script);
					return false;
				}
				ProcessStartInfo psi = new ProcessStartInfo("cscript.exe", "//nologo \"" + script + "\" " + arguments);
				psi.UseShellExecute = false;
				psi.CreateNoWindow = true;
				using (Process p = Process.Start(psi))
				{
					p.WaitForExit(60000);
					return p.HasExited && p.ExitCode == 0;
				}
			}
			catch (Exception ex)
			{
				Log.Error("Sink registration: {0}", ex.Message);
				return false;
			}
		}

		/// <summary>True when the product runs its own SMTP relay (registry &lt;suitekey&gt;\Config use_local_smtp).</summary>
		public bool IsUsingGFIMESMTP()
		{
			try
			{
				object value = SuiteRegistryValue("Config", "use_local_smtp");
				return value != null && Convert.ToInt32(value) == 1;
			}
			catch (Exception ex)
			{
				Log.Error("IsUsingGFIMESMTP: {0}", ex.Message);
				return false;
			}
		}

		/// <summary>Text of the SMTP relay's smtprelay.ini.</summary>
		public string ReadSMTPRelayConfig()
		{
			try
			{
				string iniPath = Path.Combine(SmtpRelayWorkDir(), "smtprelay.ini");
				if (File.Exists(iniPath))
					return File.ReadAllText(iniPath);
				return "Configuration file not found";
			}
			catch (Exception ex)
			{
				Log.Error("ReadSMTPRelayConfig: {0}", ex.Message);
				return "Error reading configuration: " + ex.Message;
			}
		}

		/// <summary>Whether the SMTP relay process of the product's smtprelay folder runs.</summary>
		public string GetSMTPRelayStatus()
		{
			try
			{
				string workDir = SmtpRelayWorkDir();
				string exePath = Path.Combine(workDir, "smtprelay.exe");
				if (!File.Exists(exePath))
					return "SMTP Relay executable not available";
				if (!File.Exists(Path.Combine(workDir, "smtprelay.ini")))
					return "SMTP Relay configuration file not available";

				foreach (Process p in Process.GetProcessesByName("smtprelay"))
				{
					using (p)
					{
						if (!p.HasExited)
							return string.Format("SMTP Relay process is running (PID: {0}, Memory: {1:F2} MB)", p.Id, p.WorkingSet64 / (1024.0 * 1024.0));
					}
				}
				return "SMTP Relay process is not running";
			}
			catch (Exception ex)
			{
				Log.Error("GetSMTPRelayStatus: {0}", ex.Message);
				return "Error getting status: " + ex.Message;
			}
		}

		/// <summary>The relay's folder: HKLM &lt;suitekey&gt; value "path" + smtprelay, else the product folder's smtprelay.</summary>
		private static string SmtpRelayWorkDir()
		{
			object path = SuiteRegistryValue(null, "path");
			string root = path != null ? path.ToString() : ProductPath;
			return Path.Combine(root, "smtprelay");
		}

		/// <summary>A value under HKLM\&lt;suitekey&gt;[\subKey] (64-bit view, then 32-bit), suitekey read from registrykey.ini.</summary>
		private static object SuiteRegistryValue(string subKey, string name)
		{
			string suiteKey = RegistryKeyIniAlsoInProgramFolder("suitekey");
			if (string.IsNullOrEmpty(suiteKey))
				return null;
			string keyPath = string.IsNullOrEmpty(subKey) ? suiteKey : suiteKey.TrimEnd('\\') + "\\" + subKey;
			foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
			{
				using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
				using (RegistryKey key = baseKey.OpenSubKey(keyPath))
				{
					object value = key == null ? null : key.GetValue(name);
					if (value != null)
						return value;
				}
			}
			return null;
		}

		/// <summary>A key of the [registrykey] section of registrykey.ini (product folder, else the program's folder).</summary>
		private static string RegistryKeyIniAlsoInProgramFolder(string name)
		{
			foreach (string dir in new[] { ProductPath, AppDomain.CurrentDomain.BaseDirectory, ConfigDir })
			{
				string ini = Path.Combine(dir, "registrykey.ini");
				if (!File.Exists(ini))
					continue;
				string section = string.Empty;
				foreach (string raw in File.ReadAllLines(ini))
				{
					string line = raw.Trim();
					if (line.StartsWith("[") && line.EndsWith("]"))
					{
						section = line.Substring(1, line.Length - 2);
						continue;
					}
					int eq = line.IndexOf('=');
					if (eq > 0 && section.Equals("registrykey", StringComparison.OrdinalIgnoreCase)
						&& line.Substring(0, eq).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
						return line.Substring(eq + 1).Trim();
				}
				return null;
			}
			return null;
		}
	}
}
