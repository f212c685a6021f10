/*
 * Gathers the settings a transport agent needs: file-system paths and flags from the assembly's
 * .config and from product.config XML files, the Exchange server role from a remote rule store,
 * and two SMTP promotion switches. Init runs read_config_file, which also sets up trace listeners
 * and a .NET Remoting client channel. Those two set-ups run once for all instances, through static
 * flags under one shared static lock, and the product path is likewise fixed by the first instance
 * and copied by later ones. Role flags and promotion switches load lazily on first property
 * access, each group under its own lock.
 */
namespace MEC.ExchangeAgents
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Xml.XPath;
	using System.Reflection;
	using System.Diagnostics;
	using System.Configuration;
	using System.Collections;
	using MEC.ConfigurationServices;
	using MEC;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting.Channels.Tcp;
	using System.Runtime.Remoting;

	/// <summary>
	/// Holder of settings
	/// </summary>
	/// <remarks>The constructor is invoked for each mail. Therefore, reading the settings from file is very expensive.
	/// To solve this the settings are only read once. The problem with this approach is that its not possible to
	/// distinguish one VSAPI-event-round with other VSAPI-event-round.</remarks>
	public class Settings
	{
		// Members
		string m_strModulePath = "";
		/// <summary>
		/// m_strProductPath is per instance, but it is filled from the static
		/// m_strSharedProductPath, which only the first instance to run read_config_file computes;
		/// m_LockProductPath and m_bProductPathIntitialized guard that one-time step.
		/// </summary>
		string m_strProductPath = ""; static object m_LockProductPath = new object(); static bool m_bProductPathIntitialized = false; static string m_strSharedProductPath = ""; // Shared
		string m_strSuitePath = "";
		string m_strFailedMailPath = "";
		string m_strSourceArchivesPath = "";
		private const string CATEGORY = "LandetroAvRoutingAgent";
		private const string DisableSmtpPromotionToExAppSettingKey = "LANDETRO.DisableSmtpPromotionToEX";
		private const string AllowLocalDomainSmtpPromotionToExAppSettingKey = "LANDETRO.AllowLocalDomainSmtpPromotionToEX";
		private const string AllowInsecureLocalDomainSmtpPromotionToExLegacyAppSettingKey = "LANDETRO.AllowInsecureLocalDomainSmtpPromotionToEX";
		/// <summary>
		/// Guards the one-time load of both promotion switches in EnsurePromotionSettingsLoaded.
		/// </summary>
		readonly object m_promotionSettingsLock = new object();

		/// <summary>
		/// Returns the suite path, which stays an empty string until Init (or a lazy
		/// read_config_file) has run.
		/// </summary>
		public string InstallationPath
		{
			get{ return m_strSuitePath; }
		}

		public string TempPath
		{
			get{ return m_strTempPath; }
		}

		/// <summary>
		/// m_LockCSIntitialized serializes read_cs across the three role properties;
		/// m_bCSIntitialized is set only after a fully successful read.
		/// </summary>
		private readonly object m_LockCSIntitialized = new object();
		private bool m_bCSIntitialized = false;
		private string m_strTempPath = "";
		/// <summary>
		/// This default, false for hub transport and -1 for ModExch are what callers get while the
		/// rule store cannot be read.
		/// </summary>
		private bool m_bIsEdgeServer = true; // Default ist ein Edge Server

		/// <summary>
		/// Flag that indiciate the role of the Exchange machine
		/// </summary>
		public bool IsEdgeServer 
		{
			get
			{ 
				// Because the flag stays false after any failure, each access retries read_cs (a
				// remote call) until one succeeds, and the value returned may still be the
				// default.
				lock(m_LockCSIntitialized)
				{
					if( !m_bCSIntitialized )
					{ 
						read_cs();
					}
				}
				return m_bIsEdgeServer; 
			}
		}
		private bool m_bIsHubTransportServer = false;
		/// <summary>
		/// Flag that indiciate the role of the Exchange machine
		/// </summary>
		public bool IsHubTransportServer 
		{
			get
			{ 
				lock(m_LockCSIntitialized)
				{
					if( !m_bCSIntitialized )
					{ 
						read_cs();
					}
				}
				return m_bIsHubTransportServer; 
			}
		}
		private int m_modexch = -1;
		/// <summary>
		/// Exchange mode
		/// </summary>
		public int ModExch
		{
			get
			{ 
				lock(m_LockCSIntitialized)
				{
					if( !m_bCSIntitialized )
					{ 
						read_cs();
					}
				}
				return m_modexch; 
			}
		}

		/// <summary>
		/// Fetches an IRuleDb proxy through RemotingActivator, reads the "exchenv" rule and copies
		/// three typed values into the role fields. Any failure returns early without setting
		/// m_bCSIntitialized, so the next role property access tries again.
		/// </summary>
		private void read_cs()
		{
			Trace.WriteLine("Settings::read_cs()", CATEGORY);

			RemotingActivator ra = new RemotingActivator();
			IRuleDb rtmp;
			try
			{
				rtmp = (IRuleDb)ra.GetObject(typeof(IRuleDb));
			}
			catch(Exception e)
			{
				Trace.WriteLine(String.Format("Error: Could not get instance of IRuleDb: {0}",e), CATEGORY);
				return;
			}

			IRule r = null;
			try
			{
				Trace.WriteLine("Reading exchange environment rule", CATEGORY);
				r = rtmp.Read("Rule://exchenv/exchenv");
				
				Trace.WriteLine("Reading edge server status", CATEGORY);
				// The casts throw if a value has another type; fields already assigned keep their
				// new value. For example, ISEDGESERVER read but MODEXCH failing leaves
				// IsEdgeServer updated, ModExch at -1 and the read to be repeated.
				m_bIsEdgeServer = (bool)r.GetValue("ISEDGESERVER");
				Trace.WriteLine("IsEdgeServer: " + m_bIsEdgeServer.ToString(), CATEGORY);

				m_bIsHubTransportServer = (bool)r.GetValue("ISHUBTRANSPORTSERVER");
				Trace.WriteLine("IsHubTransportServer: " + m_bIsHubTransportServer.ToString(), CATEGORY);

				m_modexch = (int)r.GetValue("MODEXCH");
				Trace.WriteLine("ModExch: " + m_modexch, CATEGORY);

				r.Close();
				m_bCSIntitialized = true;
			}
			catch(Exception e)
			{
				Trace.WriteLine("error: read_cs(): " + e.ToString(), CATEGORY);
				// The rule is closed on both the success and the failure path; r is null here only
				// when Read itself threw.
				if( r != null ) r.Close();
				return;
			}
		}

		public string ProductPath
		{
			get{ return m_strProductPath; }
		}

		private bool m_sourcearchives = false;
		public bool SourceArchives
		{
			get{ return m_sourcearchives; }
		}

		public string FailedMailPath
		{
			get{ return m_strFailedMailPath; }
		}

		public string SourceArchivesPath
		{
			get{ return m_strSourceArchivesPath; }
		}
		
		/// <summary>
		/// m_configuration is also set as a side effect of read_config_file, so GetBoolAppSetting
		/// can reuse the configuration Init already opened.
		/// </summary>
		bool m_promotionSettingsInitialized = false;
		bool m_disableSmtpPromotionToEx = false;
		bool m_allowLocalDomainSmtpPromotionToEx = false;
		private System.Configuration.Configuration m_configuration = null;

		public bool DisableSmtpPromotionToEX
		{
			get
			{
				EnsurePromotionSettingsLoaded();
				return m_disableSmtpPromotionToEx;
			}
		}

		public bool AllowLocalDomainSmtpPromotionToEX
		{
			get
			{
				EnsurePromotionSettingsLoaded();
				return m_allowLocalDomainSmtpPromotionToEx;
			}
		}

		/// <summary>
		/// Loads both switches once under m_promotionSettingsLock; later calls return at once, so
		/// config changes after the first access are not seen.
		/// </summary>
		private void EnsurePromotionSettingsLoaded()
		{
			lock (m_promotionSettingsLock)
			{
				if (m_promotionSettingsInitialized)
					return;

				m_disableSmtpPromotionToEx = GetBoolAppSetting(DisableSmtpPromotionToExAppSettingKey, false);
				// The legacy key is consulted only when the primary key yields no recognised value
				// (see GetBoolAppSetting).
				m_allowLocalDomainSmtpPromotionToEx = GetBoolAppSetting(AllowLocalDomainSmtpPromotionToExAppSettingKey, AllowInsecureLocalDomainSmtpPromotionToExLegacyAppSettingKey, false);
				m_promotionSettingsInitialized = true;
			}
		}

		private bool GetBoolAppSetting(string key, bool defaultValue)
		{
			return GetBoolAppSetting(key, null, defaultValue);
		}

		/// <summary>
		/// Looks up key, then legacyKey if it differs, in the assembly's appSettings; a missing or
		/// blank entry falls back to product.config files for that key. The first recognised
		/// boolean wins, and anything else, including an exception, gives defaultValue.
		/// </summary>
		private bool GetBoolAppSetting(string key, string legacyKey, bool defaultValue)
		{
			try
			{
				if (m_configuration == null)
				{
					// Opens the configuration lazily when Init was never called; errors are
					// swallowed and leave m_configuration null, which makes the method return
					// defaultValue.
					try { read_config_file(); } catch {}
				}

				if (m_configuration == null || m_configuration.AppSettings == null)
					return defaultValue;

				ArrayList keys = new ArrayList();
				if (!string.IsNullOrEmpty(key))
					keys.Add(key);

				if (!string.IsNullOrEmpty(legacyKey) && !legacyKey.Equals(key, StringComparison.Ordinal))
					keys.Add(legacyKey);

				for (int i = 0; i < keys.Count; i++)
				{
					string currentKey = keys[i] as string;
					if (string.IsNullOrEmpty(currentKey))
						continue;

					KeyValueConfigurationElement setting = m_configuration.AppSettings.Settings[currentKey];

					// Only a missing or blank entry goes to product.config; a present but
					// unrecognised value does not.
					if (setting == null || setting.Value == null || setting.Value.Trim().Length == 0)
					{
						bool installedProductValue;
						if (!TryReadBoolFromInstalledProductConfig(currentKey, out installedProductValue))
							continue;

						return installedProductValue;
					}

					string value = setting.Value.Trim();

					bool parsed;
					// bool.TryParse accepts "true"/"false" in any letter case, e.g. " TRUE " after
					// Trim gives true.
					if (bool.TryParse(value, out parsed))
						return parsed;

					// Allow 1/0 and yes/no variants
					if (value == "1" || value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("y", StringComparison.OrdinalIgnoreCase))
						return true;
					// Any other text, e.g. "on", falls through to the next key; after the last key
					// the method returns defaultValue.
					if (value == "0" || value.Equals("no", StringComparison.OrdinalIgnoreCase) || value.Equals("n", StringComparison.OrdinalIgnoreCase))
						return false;
				}
			}
			catch
			{
				// ignore - defaults are OFF
			}

			return defaultValue;
		}

		/// <summary>
		/// Searches product.config files named from the SettingsDir, ProductPath and SuitePath
		/// appSettings for an &lt;add key=... value=...&gt; under /appSettings. It returns true
		/// with the parsed value from the first file that has the key with a recognised boolean,
		/// and false otherwise or on any exception.
		/// </summary>
		private bool TryReadBoolFromInstalledProductConfig(string key, out bool value)
		{
			value = false;

			try
			{
				if (m_configuration == null || m_configuration.AppSettings == null)
					return false;

				ArrayList candidates = new ArrayList();

				KeyValueConfigurationElement settingsDirSetting = m_configuration.AppSettings.Settings["SettingsDir"];
				if (settingsDirSetting != null && settingsDirSetting.Value != null)
				{
					string settingsDir = settingsDirSetting.Value.Trim();
					if (settingsDir.Length > 0)
					{
						candidates.Add(Path.Combine(settingsDir, "product.config"));
					}
				}

				KeyValueConfigurationElement productPathSetting = m_configuration.AppSettings.Settings["ProductPath"];
				if (productPathSetting != null && productPathSetting.Value != null)
				{
					string productPath = productPathSetting.Value.Trim();
					if (productPath.Length > 0)
					{
						// Uses the raw ProductPath setting, not the trimmed shared product path;
						// e.g. "C:\Prod" gives "C:\Prod\Data\product.config".
						candidates.Add(Path.Combine(Path.Combine(productPath, "Data"), "product.config"));
					}
				}

				KeyValueConfigurationElement suitePathSetting = m_configuration.AppSettings.Settings["SuitePath"];
				if (suitePathSetting != null && suitePathSetting.Value != null)
				{
					string suitePath = suitePathSetting.Value.Trim();
					if (suitePath.Length > 0)
					{
						// For SuitePath "C:\Suite" this adds
						// "C:\Suite\Antispam\Data\product.config", then the "AntiSpam" spelling,
						// then "C:\Suite\data\product.config"; on a case-insensitive file system
						// the first two name the same file.
						candidates.Add(Path.Combine(Path.Combine(Path.Combine(suitePath, "Antispam"), "Data"), "product.config"));
						candidates.Add(Path.Combine(Path.Combine(Path.Combine(suitePath, "AntiSpam"), "Data"), "product.config"));
						candidates.Add(Path.Combine(Path.Combine(suitePath, "data"), "product.config"));
					}
				}

				for (int i = 0; i < candidates.Count; i++)
				{
					string candidate = candidates[i] as string;
					if (string.IsNullOrEmpty(candidate) || !File.Exists(candidate))
						continue;

					// An existing file that lacks the key or has an unrecognised value moves on to
					// the next candidate, but unreadable XML throws and ends the whole search with
					// false.
					XPathDocument doc = new XPathDocument(candidate);
					XPathNavigator nav = doc.CreateNavigator();
					XPathNavigator addNode = nav.SelectSingleNode("/appSettings/add[@key='" + key + "']");
					if (addNode == null)
						continue;

					string raw = addNode.GetAttribute("value", string.Empty);
					if (raw == null)
						continue;

					raw = raw.Trim();
					if (raw.Length == 0)
						continue;

					bool parsed;
					if (bool.TryParse(raw, out parsed))
					{
						value = parsed;
						return true;
					}

					if (raw == "1" || raw.Equals("yes", StringComparison.OrdinalIgnoreCase) || raw.Equals("y", StringComparison.OrdinalIgnoreCase))
					{
						value = true;
						return true;
					}

					if (raw == "0" || raw.Equals("no", StringComparison.OrdinalIgnoreCase) || raw.Equals("n", StringComparison.OrdinalIgnoreCase))
					{
						value = false;
						return true;
					}
				}
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Loads remoting client metadata from the given file and registers a TCP client channel,
		/// at most once for all instances. Failures are logged and rethrown with the flag still
		/// false, so a later call can try again.
		/// </summary>
		static void init_remoting(string file)
		{
			try
			{
				// The flag is tested inside the shared static lock, so concurrent callers cannot
				// register the channel twice.
				lock( m_LockStaticInit )
				if(!m_remoting_initiazed)
				{
					LoadComponents(file);

					// register client side channels
					Trace.WriteLine("Registering client TCP channel", CATEGORY);
					try
					{
						TcpClientChannel clientChannel = new TcpClientChannel(); 
						clientChannel.IsSecured = false;
						// The second argument turns channel security off, matching IsSecured =
						// false above.
						ChannelServices.RegisterChannel(clientChannel, false); 
						Trace.WriteLine("Client TCP channel registered", CATEGORY);
					}
					catch(RemotingException)
					{
						// RegisterChannel throws RemotingException when a channel of the same name
						// exists; that case still counts as success.
						Trace.WriteLine("Client TCP channel already registered", CATEGORY);
					}

					// Set only after LoadComponents and registration got through, which is what
					// lets EnsureRemoting retry.
					m_remoting_initiazed = true;
				}
			}
			catch(Exception
			e)
			{
				Trace.WriteLine("failed initializing remoting: " + e.Message, CATEGORY);
				throw;
			}
		}

		/// <summary>
		/// Retry initialising remoting if it failed during construction.
		/// Call this before creating any proxy objects so that scanning
		/// is available as soon as the MEC ConfigServer comes online.
		/// </summary>
		public void EnsureRemoting()
		{
			// m_strRemotingSettingsFile is null until read_config_file reaches the remoting step,
			// so this does nothing before that. The unlocked flag test is rechecked inside
			// init_remoting under the lock.
			if (!m_remoting_initiazed && m_strRemotingSettingsFile != null)
			{
				try
				{
					init_remoting(m_strRemotingSettingsFile);
					Trace.WriteLine("EnsureRemoting: remoting initialized on retry", CATEGORY);
				}
				catch (Exception e)
				{
					Trace.WriteLine("warning: EnsureRemoting retry failed (scanning still unavailable): " + e.Message, CATEGORY);
				}
			}
		}

		static void LoadComponents(string file)
		{
			MEC.RemotingConfigurationHelper.LoadRemotingClientMetadata(file);
		}

		/// <summary>
		/// Static, so one successful init_remoting serves every Settings instance.
		/// </summary>
		static bool m_remoting_initiazed = false; // static
		static string m_strRemotingSettingsFile = null; // static: path to rclientsettings.xml for retry
		
		/// <summary>
		/// Reads system.diagnostics/trace/listeners from the given config file and applies each
		/// &lt;remove&gt; and &lt;add&gt; to Trace.Listeners in document order, at most once for
		/// all instances.
		/// </summary>
		static void init_diagnostic(string file)
		{
			try
			{
				lock( m_LockStaticInit )
				if(!m_diagnostic_initiazed)
				{
					// Set before anything is loaded, so a failure here is never retried by later
					// instances.
					m_diagnostic_initiazed = true;
					try
					{
						StreamReader srdr = new StreamReader(file);

						XmlDocument doc = new XmlDocument();
						doc.XmlResolver = null;
						// The XmlDocument load throws on malformed XML before any listener is
						// touched.
						using( srdr )
							doc.Load(srdr);

						XPathDocument xpdoc = new XPathDocument(file);
						XPathNavigator nav = xpdoc.CreateNavigator();

						XPathExpression listener_expr = nav.Compile("/configuration/system.diagnostics/trace/listeners/*");
						XPathNodeIterator iter = nav.Select(listener_expr);

						while(iter.MoveNext())
						{
							//
							// remove given listener
							//
							if(iter.Current.LocalName.Equals("remove"))
							{
								Trace.Listeners.Remove(iter.Current.GetAttribute("name", ""));
							}
							//
							// add listener
							//
							else if( iter.Current.LocalName.Equals("add") )
							{
								string name = iter.Current.GetAttribute("name", "");

								// Trace settings change only if at least one <add> entry is
								// present.
								Trace.AutoFlush = true;
								Trace.IndentSize = 0;
								//--------------------------------------------------------------
								// create instance of TraceListener-derived class
								//--------------------------------------------------------------
								Type factory = Type.GetType( iter.Current.GetAttribute("type", "") );
								// The listener type needs a constructor taking (initializeData,
								// name) strings. If Type.GetType returns null, CreateInstance
								// throws, later entries are skipped and listeners already added
								// stay registered.
								TraceListener l = (TraceListener)Activator.CreateInstance(factory, new object[] {iter.Current.GetAttribute("initializeData", ""), iter.Current.GetAttribute("name", "")});
								Trace.Listeners.Add(l);
							}
						}
					}
					catch(Exception e)
					{
						Trace.WriteLine("init_diagnostic excecption: " + e.Message, CATEGORY);
						throw;
					}
				}
			}
			catch(Exception
			e)
			{
				Trace.WriteLine("failed to initialize logging: " + e.Message);
				throw;
			}
		}
		static bool m_diagnostic_initiazed = false; // static
		/// <summary>
		/// One lock shared by init_remoting and init_diagnostic, so the two static set-ups never
		/// run at the same time.
		/// </summary>
		static object m_LockStaticInit = new object(); // static

		/// <summary>
		/// Fills the paths, m_configuration and m_sourcearchives, and triggers the diagnostics and
		/// remoting set-ups. Failures in those set-ups and in the SourceArchives read are logged
		/// and tolerated; anything else is logged and rethrown to the caller of Init.
		/// </summary>
		void read_config_file()
		{
			try
			{
				Assembly thisAssembly = Assembly.GetExecutingAssembly();
				m_strModulePath = thisAssembly.Location;

				try
				{
					// For an assembly at "C:\Suite\Agent.dll" the listeners come from
					// "C:\Suite\Agent.dll.config".
					init_diagnostic(m_strModulePath + ".config");
				}
				catch(Exception ex)
				{
					Trace.WriteLine("warning: init_diagnostic failed: " + ex.Message, CATEGORY);
				}

				try
				{
					// OpenExeConfiguration with a path opens that path plus ".config"; the
					// fallback opens the host process's own configuration.
					m_configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(m_strModulePath);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("warning: OpenExeConfiguration failed: " + ex.Message, CATEGORY);
					m_configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
				}

				AppSettingsSection appconfig = m_configuration.AppSettings;
				//--------------------------------------------------------------
				// set temp path
				//--------------------------------------------------------------
				m_strTempPath = appconfig.Settings["TempPath"]?.Value ?? Path.GetTempPath();
				// E.g. TempPath "D:\Tmp" gives "D:\Tmp\LandetroAvRoutingAgent".
				m_strTempPath += "\\LandetroAvRoutingAgent";
				//--------------------------------------------------------------

				char[] chr = {'\\'};

				//--------------------------------------------------------------
				// set suite path
				//--------------------------------------------------------------
				m_strSuitePath = ( appconfig.Settings["SuitePath"]?.Value ?? Path.GetDirectoryName(m_strModulePath) );
				// remove trailing backslashes
				m_strSuitePath = m_strSuitePath.TrimEnd(chr);

				Trace.WriteLine("Suite path: " + m_strSuitePath, CATEGORY);

				lock( m_LockProductPath )
				{
					if( !m_bProductPathIntitialized )
					{
						// Only the first instance reads ProductPath (defaulting to its suite
						// path); later instances copy this value even if their own configuration
						// differs.
						m_strSharedProductPath = ( appconfig.Settings["ProductPath"]?.Value ?? m_strSuitePath );
						// remove trailing backslashes
						m_strSharedProductPath = m_strSharedProductPath.TrimEnd(chr);
						m_bProductPathIntitialized = true;
					}
					m_strProductPath = m_strSharedProductPath;
				}
				
				Trace.WriteLine("Product path: " + m_strProductPath, CATEGORY);

				//--------------------------------------------------------------
				// set failed mail path
				//--------------------------------------------------------------
				m_strFailedMailPath = m_strProductPath + "\\FailedMails";

				Trace.WriteLine("Failed mail path: " + m_strFailedMailPath, CATEGORY);
				//--------------------------------------------------------------
				// set source archives path
				//--------------------------------------------------------------
				m_strSourceArchivesPath = m_strProductPath + "\\SourceArchives";

				Trace.WriteLine("Source archvives path: " + m_strSourceArchivesPath, CATEGORY);
				//--------------------------------------------------------------
				// set remoting client settings
				//--------------------------------------------------------------
				string file = m_strProductPath + "\\data\\rclientsettings.xml";
				// Stored statically before the attempt so EnsureRemoting can retry with the same
				// file.
				m_strRemotingSettingsFile = file;
				try
				{
					init_remoting(file);
				}
				catch(Exception ex)
				{
					// A remoting failure does not stop Init; remote calls stay unavailable until a
					// retry succeeds.
					Trace.WriteLine("warning: init_remoting failed (will retry on next agent creation): " + ex.Message, CATEGORY);
				}

				//--------------------------------------------------------------
				// read global product configuration
				//--------------------------------------------------------------
				try
				{
					// This product.config is looked up under the suite path, not the product path.
					string landetroProductConfigFile = m_strSuitePath + "\\data\\product.config";
					read_sourcearchives(landetroProductConfigFile);
				}
				catch(System.NullReferenceException)
				{
					Trace.WriteLine("SourceArchives value not set", CATEGORY);
					m_sourcearchives = false; // default
				}
				catch(Exception ex)
				{
					Trace.WriteLine("warning: read_config_file Exception: " + ex.Message, CATEGORY);
					m_sourcearchives = false; // default
				}
				//--------------------------------------------------------------

				Trace.WriteLine("sourcearchives: " + m_sourcearchives.ToString(), CATEGORY);
			}
			catch(Exception
			e)
			{
				Trace.WriteLine("error: read_config_file exception: " + e.ToString(), CATEGORY);
				throw;
			}
		}

		/// <summary>
		/// Sets m_sourcearchives from the first &lt;add key="SourceArchives"&gt; under
		/// /appSettings; if there is none the field keeps its value. Any value other than "0"
		/// counts as on, e.g. "false" or an empty value gives true; a missing file throws to the
		/// caller.
		/// </summary>
		private void read_sourcearchives(string file)
		{
			//--------------------------------------------------------------
			// open XML file
			//--------------------------------------------------------------
			XPathDocument xpdoc = new XPathDocument(file);
			XPathNavigator nav = xpdoc.CreateNavigator();
			XPathExpression expr = nav.Compile("/appSettings/*");
			XPathNodeIterator iter = nav.Select(expr);
			while(iter.MoveNext())
			{
				if( iter.Current.LocalName.Equals("add") && iter.Current.GetAttribute("key", "").Equals("SourceArchives") )
				{
					m_sourcearchives = iter.Current.GetAttribute("value", "") != "0" ? true : false;
					return;
				}
			}
		}

		/// <summary>
		/// Must run before the path properties are useful; until then they return empty strings.
		/// </summary>
		public void Init()
		{
			read_config_file();
		}
	}
}
