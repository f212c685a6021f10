using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Sql;
using System.Diagnostics;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.ServiceProcess;
using System.Xml.Serialization;
using FenvoDex;
using MailEssentials.Configuration;
using MEC.ConfigurationServices;
using Microsoft.Win32;

namespace MEC.Configuration
{
	/// <summary>
	/// The product itself: folders, version, registry values of the product and suite keys
	/// (named in registrykey.ini), the anti-spam database, web addresses, the SMTP and SQL
	/// servers of the network, cluster state, event sinks, local users and the shared serial.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string LocalUsersFile = "LocalUsers.xml";
		private const string VersionKey = "SOFTWARE\\LANDETRO\\SelraNix\\MailSecurity";
		private const string ClusterService = "ClusSvc";

		/// <summary>Licence key read before a licence change, kept for the caller that compares old and new types.</summary>
		private static string _oldKey = string.Empty;

		/// <summary>The suite folder (app setting SuitePath), else the suite key's path, else the product folder.</summary>
		private static string SuitePathOrSuiteKey
		{
			get
			{
				string suite = ConfigurationManager.AppSettings["SuitePath"];
				if (!string.IsNullOrEmpty(suite))
					return suite;
				object path = C_RegistryValue("suitekey", null, "path");
				return path != null ? path.ToString() : ProductPath;
			}
		}

		/// <summary>A key of the [registrykey] section of registrykey.ini in the product folder.</summary>
		private static string RegistryKeyIni(string name)
		{
			foreach (string dir in new[] { ProductPath, ConfigDir })
			{
				string ini = Path.Combine(dir, "registrykey.ini");
				if (!File.Exists(ini))
					continue;
				string section = string.Empty;
				foreach (string raw in File.ReadAllLines(ini))
				{
					string line = raw.Trim();
					if (line.StartsWith("[") && line.EndsWith("]"))
						section = line.Substring(1, line.Length - 2);
					else if (string.Equals(section, "registrykey", StringComparison.OrdinalIgnoreCase) && line.Contains("="))
					{
						int eq = line.IndexOf('=');
						if (string.Equals(line.Substring(0, eq).Trim(), name, StringComparison.OrdinalIgnoreCase))
							return line.Substring(eq + 1).Trim();
					}
				}
			}
			return null;
		}

		/// <summary>A value under HKLM (32-bit view) of the key named iniKey in registrykey.ini, in subKey.</summary>
		private static object C_RegistryValue(string iniKey, string subKey, string name)
		{
			string root = RegistryKeyIni(iniKey);
			if (string.IsNullOrEmpty(root))
				return null;
			string keyPath = string.IsNullOrEmpty(subKey) ? root : root.TrimEnd('\\') + "\\" + subKey;
			using (RegistryKey lm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			using (RegistryKey key = lm.OpenSubKey(keyPath))
			{
				return key == null ? null : key.GetValue(name);
			}
		}

		private static string AntispamDbPath
		{
			get { return Path.Combine(Path.Combine(SuitePathOrSuiteKey, "Antispam"), "config.mdb"); }
		}

		/// <summary>OleDb connection string of the anti-spam database (Antispam\config.mdb of the suite).</summary>
		private static string AntispamConnString()
		{
			string provider = Environment.Is64BitProcess ? "Microsoft.ACE.OLEDB.12.0" : "Microsoft.Jet.OLEDB.4.0";
			return string.Format("Provider={0};Data Source={1};User Id=admin;Password=;", provider, AntispamDbPath);
		}

		/// <summary>
		/// Fails as the provider would when the anti-spam database file is missing, before a
		/// connection object is made.
		/// </summary>
		private static void RequireAntispamDb()
		{
			if (!File.Exists(AntispamDbPath))
				throw new FileNotFoundException("Anti-spam database not found", AntispamDbPath);
		}

		/// <summary>The product folder, ending in its separator: callers append the names of its files and folders.</summary>
		public string GetProductFolder()
		{
			return ProductPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
		}

		public string GetSuiteFolder()
		{
			return SuitePathOrSuiteKey;
		}

		public string GetMEConfigConnString()
		{
			return AntispamConnString();
		}

		/// <summary>Base of the public folders (product key\config, PFBase), 0 when not set.</summary>
		public int GetPFBase()
		{
			object value = C_RegistryValue("usekey", "config", "PFBase");
			return value == null ? 0 : Convert.ToInt32(value);
		}

		/// <summary>Major version of the product, from the product name rule.</summary>
		public string GetMajorVers()
		{
			IRule rule = Rules.Read("Rule://PRODUCTNAME/<default>");
			try
			{
				return Convert.ToString(rule.GetValue("MAJORVER"), CultureInfo.InvariantCulture);
			}
			finally
			{
				rule.Close();
			}
		}

		/// <summary>{ "major.minor", build, description, "", "", displayed version } from the product's registry key.</summary>
		public string[] GetVersionInformation()
		{
			string root = VersionKey;
			using (RegistryKey lm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			using (RegistryKey product = lm.OpenSubKey(root))
			using (RegistryKey name = lm.OpenSubKey(root + "\\StandardSchema\\MSECGW\\ProductName"))
			{
				if (product == null || name == null)
					throw new InvalidOperationException("Product version not found in HKLM\\" + root);
				// The version page reads the displayed version at index 5 (3 and 4 are read by no caller).
				string version = name.GetValue("MajorVer") + "." + name.GetValue("MinorVer");
				return new string[]
				{
					version,
					Convert.ToString(product.GetValue("Build")),
					Convert.ToString(name.GetValue("Long")),
					string.Empty,
					string.Empty,
					version
				};
			}
		}

		public string GetOSLanguage()
		{
			return CultureInfo.InstalledUICulture.Name;
		}

		/// <summary>Address of the web interface (suite key, WebAddress).</summary>
		public string GetWebAddressPath()
		{
			return Convert.ToString(C_RegistryValue("suitekey", null, "WebAddress"));
		}

		/// <summary>Address the RSS feeds are served on (suite key, RssWebAddress).</summary>
		public string GetRssWebAddressPath()
		{
			return Convert.ToString(C_RegistryValue("suitekey", null, "RssWebAddress"));
		}

		/// <summary>Whether status notifications are shown (product key\Config, StatusNotifications); shown unless set to 0.</summary>
		public bool GetStatusNotifications()
		{
			object value = C_RegistryValue("usekey", "Config", "StatusNotifications");
			return value == null || Convert.ToInt32(value) != 0;
		}

		public string Oldkey
		{
			get { return _oldKey; }
			set { _oldKey = value ?? string.Empty; }
		}

		/// <summary>Gives the licence key to the anti-spam side as its serial.</summary>
		public void SetSharedSerialNumber(string serial)
		{
			RequireAntispamDb();
			using (IConfiguration configuration = ConfigurationFactory.Open(SuitePathOrSuiteKey))
			{
				configuration.SerialKey = serial;
			}
			Log.Info("SetSharedSerialNumber: serial shared");
		}

		public string EncryptMEPassword(string key, string password)
		{
			if (string.IsNullOrEmpty(password))
				return password;
			return LANDETROCrypto.SimpleEncrypt(key, password);
		}

		public string DecryptMEPassword(string key, string password)
		{
			if (string.IsNullOrEmpty(password))
				return password;
			return LANDETROCrypto.SimpleDecrypt(key, password);
		}

		/// <summary>The users of a non-directory install (settings folder, LocalUsers.xml).</summary>
		public ArrayList GetLocalUsers()
		{
			string path = Path.Combine(ConfigDir, LocalUsersFile);
			if (!File.Exists(path))
				return new ArrayList();
			using (FileStream fs = File.OpenRead(path))
			{
				return new ArrayList((string[])new XmlSerializer(typeof(string[])).Deserialize(fs));
			}
		}

		public void SetLocalUsers(ArrayList users)
		{
			List<string> list = new List<string>();
			if (users != null)
			{
				foreach (object user in users)
				{
					string name = Convert.ToString(user).Trim();
					if (name.Length > 0 && !list.Contains(name))
						list.Add(name);
				}
			}
			WriteXml(Path.Combine(ConfigDir, LocalUsersFile), list.ToArray());
			Log.Info("SetLocalUsers: {0} users", list.Count);
		}

		/// <summary>Writes an object as XML through a temporary file, so a reader never sees half a file.</summary>
		private static void WriteXml(string path, object value)
		{
			string tmp = path + ".tmp";
			using (FileStream fs = File.Create(tmp))
			{
				new XmlSerializer(value.GetType()).Serialize(fs, value);
			}
			if (File.Exists(path))
				File.Delete(path);
			File.Move(tmp, path);
		}

		/// <summary>Names of the SMTP virtual servers of IIS, in instance order (index + 1 is the instance).</summary>
		public ArrayList GetSmtpServers()
		{
			SortedList<int, string> servers = new SortedList<int, string>();
			using (DirectoryEntry smtpSvc = new DirectoryEntry("IIS://localhost/SMTPSVC"))
			{
				foreach (DirectoryEntry child in smtpSvc.Children)
				{
					using (child)
					{
						int instance;
						if (child.SchemaClassName == "IIsSmtpServer" && int.TryParse(child.Name, out instance))
							servers[instance] = Convert.ToString(child.Properties["ServerComment"].Value);
					}
				}
			}
			return new ArrayList((ICollection)servers.Values);
		}

		/// <summary>SQL Server instances seen on the network, as server[\instance].</summary>
		public ArrayList GetSqlServers()
		{
			ArrayList servers = new ArrayList();
			DataTable table = SqlDataSourceEnumerator.Instance.GetDataSources();
			foreach (DataRow row in table.Rows)
			{
				string server = Convert.ToString(row["ServerName"]);
				string instance = Convert.ToString(row["InstanceName"]);
				servers.Add(string.IsNullOrEmpty(instance) ? server : server + "\\" + instance);
			}
			servers.Sort();
			return servers;
		}

		/// <summary>True when this machine is a cluster node (the cluster service is installed).</summary>
		public bool IsCluster
		{
			get { return ClusterServiceStatus() != null; }
		}

		/// <summary>True when this machine is a running cluster node.</summary>
		public bool IsClusterActive
		{
			get { return ClusterServiceStatus() == ServiceControllerStatus.Running; }
		}

		private static ServiceControllerStatus? ClusterServiceStatus()
		{
			try
			{
				foreach (ServiceController service in ServiceController.GetServices())
				{
					using (service)
					{
						if (string.Equals(service.ServiceName, ClusterService, StringComparison.OrdinalIgnoreCase))
							return service.Status;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Cluster service: {0}", ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Registers the product's event sinks (rules of type smtpsinks) on one SMTP virtual server
		/// with the smtpreg.vbs tool of the product folder.
		/// </summary>
		public bool RegisterSinks(int instance)
		{
			bool ok = true;
			IEnumRules sinks = Rules.EnumRules("", RULETYPES.SMTPSINKS);
			try
			{
				while (sinks.MoveNext())
				{
					IRule sink = sinks.CurrentRule;
					try
					{
						if (!Convert.ToBoolean(sink.GetValue(SMTPSINKS.ENABLERULE)))
							continue;
						string arguments = string.Format("/add {0} \"{1}\" \"{2}\" {3} \"{4}\"", instance,
							sink.GetValue(SMTPSINKS.EVENTGUID), sink.GetValue(SMTPSINKS.DISPLAYNAME),
							sink.GetValue(SMTPSINKS.SINKCLASS), sink.GetValue(SMTPSINKS.RULE));
						bool added = RunSmtpReg(arguments);
						if (added)
							added = RunSmtpReg(string.Format("/setprop {0} \"{1}\" \"{2}\" Source Priority {3}", instance,
								sink.GetValue(SMTPSINKS.EVENTGUID), sink.GetValue(SMTPSINKS.DISPLAYNAME), sink.GetValue(SMTPSINKS.PRIORITY)));
						ok &= added;
					}
					finally
					{
						sink.Close();
					}
				}
			}
			finally
			{
				sinks.Close();
			}
			Log.Info("RegisterSinks {0}: {1}", instance, ok);
			return ok;
		}

		private static bool RunSmtpReg(string arguments)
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
			try
			{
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
	}
}
