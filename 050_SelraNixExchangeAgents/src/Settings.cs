/*
 * Supplies this transport agent's settings on top of SettingsBase: on config load it turns trace
 * listeners on or off from the assembly's .config file, and it registers remoting client types
 * from a component file. IsExchange2025 checks the registry for a Exchange v15 build at or above a
 * minimum version. The perimeter settings are fetched from a remoted IConfiguration object. The
 * SMTP-promotion switches go through GetBoolAppSetting, which checks appSettings and then falls
 * back to installed product.config files. Every lookup here turns a failure into a default value
 * or false instead of throwing.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Xml;
using System.Data;
using System.Xml.XPath;
using Microsoft.Win32;
using MEC;
using MEC.ExchangeAgents.Base;
using System.Collections;
using SelraNix.ML.MECS;

namespace SelraNix.ExchangeAgents
{
    public class Settings : MEC.ExchangeAgents.Base.SettingsBase
    {
        /// <summary>
        /// Passed to the base constructor and used as the trace category on every Trace.WriteLine
        /// in this class.
        /// </summary>
        private const string Category = "FenroTia";
        /// <summary>
        /// Process-wide guard, so InitDiagnostic applies listener configuration at most once, even
        /// if several Settings instances are created.
        /// </summary>
        private static bool diagnosticInitialized = false;
        /// <summary>
        /// The switch keys below are looked up first in the loaded appSettings and then in
        /// product.config files; the legacy key is consulted only after the current one.
        /// </summary>
        private const string DisableSmtpPromotionToExAppSettingKey = "LANDETRO.DisableSmtpPromotionToEX";
        private const string AllowLocalDomainSmtpPromotionToExAppSettingKey = "LANDETRO.AllowLocalDomainSmtpPromotionToEX";
        private const string AllowInsecureLocalDomainSmtpPromotionToExLegacyAppSettingKey = "LANDETRO.AllowInsecureLocalDomainSmtpPromotionToEX";

        /// <summary>
        /// Returns true for null, for "" and for strings made only of whitespace, e.g. " \t".
        /// </summary>
        private static bool IsNullOrWhiteSpace(string value)
        {
            if (value == null)
            {
                return true;
            }
            for (int i = 0; i < value.Length; i++)
            {
                if (!char.IsWhiteSpace(value[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool TryParseVersion(string input, out Version version)
        {
            version = null;
            if (input == null)
            {
                return false;
            }

            string[] segments = input.Split(new char[] { '.' });
            if (segments.Length < 2)
            {
                return false;
            }

            int major;
            int minor;
            int build = 0;
            int revision = 0;

            if (!int.TryParse(segments[0], out major))
            {
                return false;
            }
            if (!int.TryParse(segments[1], out minor))
            {
                return false;
            }

            if (segments.Length > 2)
            {
                int.TryParse(segments[2], out build);
            }
            if (segments.Length > 3)
            {
                int.TryParse(segments[3], out revision);
            }

            try
            {
                version = new Version(major, minor, build, revision);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the given path first. If that fails and the path is under SOFTWARE, it retries
        /// under the 32-bit redirection node, e.g. "SOFTWARE\Microsoft\X" becomes
        /// "SOFTWARE\Wow6432Node\Microsoft\X". Returns null when neither opens, and the caller owns
        /// and disposes the returned key.
        /// </summary>
        private static RegistryKey OpenRegistryPathWowAware(RegistryKey root, string subKeyPath)
        {
            RegistryKey key = root.OpenSubKey(subKeyPath);
            if (key != null)
            {
                return key;
            }

            if (subKeyPath.StartsWith("SOFTWARE\\", StringComparison.OrdinalIgnoreCase))
            {
                string suffix = subKeyPath.Substring("SOFTWARE\\".Length);
                string wowPath = "SOFTWARE\\Wow6432Node\\" + suffix;
                key = root.OpenSubKey(wowPath);
            }

            return key;
        }

        /// <summary>
        /// DTDs are ignored and no resolver is set, so no external entities or schemas are fetched.
        /// XPathDocument reads the whole file into memory, which is why the reader can be disposed
        /// before the document is used.
        /// </summary>
        private static XPathDocument LoadXPathDocument(string file)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            readerSettings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(file, readerSettings))
            {
                return new XPathDocument(reader);
            }
        }

        /// <summary>
        /// Marks the agent as running on a Hub Transport server rather than an Edge server, using
        /// fields of the base class.
        /// </summary>
        public Settings() : base(Category)
        {
            m_bIsHubTransportServer = true;
            m_bIsEdgeServer = false;
        }

        /// <summary>
        /// The file is read as the typed RemotingClientSettings DataSet, with any inline schema
        /// ignored. Each Component row maps a remotable type to a URL, so later activations of that
        /// type in this process resolve to the remote endpoint. GetConfiguration depends on such a
        /// registration for IConfiguration.
        /// </summary>
        protected override void LoadComponents(string file)
        {
            RemotingClientSettings settings = new RemotingClientSettings();
            settings.ReadXml(file, XmlReadMode.IgnoreSchema);
            foreach (RemotingClientSettings.ComponentRow row in settings.Component)
            {
                System.Runtime.Remoting.WellKnownClientTypeEntry client = new WellKnownClientTypeEntry(row.RemotableObject, row.Assembly, row.URL);
                RemotingConfiguration.RegisterWellKnownClientType(client);
            }
        }

        /// <summary>
        /// Goes through the trace listener elements of the config file in document order: "remove"
        /// drops a listener by name and "add" creates one. Other element names are skipped.
        /// </summary>
        private static void InitDiagnostic(string file)
        {
            try
            {
                if (false == diagnosticInitialized)
                {
                    // Set before any parsing happens, so a malformed or missing config file is not
                    // retried on later calls.
                    diagnosticInitialized = true;
                    XPathDocument doc = LoadXPathDocument(file);
                    XPathNavigator nav = doc.CreateNavigator();
                    XPathExpression expr = nav.Compile(@"/configuration/system.diagnostics/trace/listeners/*");
                    XPathNodeIterator iter = nav.Select(expr);
                    while (iter.MoveNext())
                    {
                        if (iter.Current.LocalName.Equals("remove", StringComparison.Ordinal))
                        {
                            Trace.Listeners.Remove(iter.Current.GetAttribute("name", string.Empty));
                        }
                        else if (iter.Current.LocalName.Equals("add", StringComparison.Ordinal))
                        {
                            // Global Trace settings, set only when at least one listener is added.
                            Trace.AutoFlush = true;
                            Trace.IndentSize = 0;

                            // read listener type from config file
                            string type = iter.Current.GetAttribute("type", string.Empty);

                            // locate listener
                            Type t = Type.GetType(type);
                            // Type.GetType resolves names without an assembly qualifier only from
                            // the calling assembly and mscorlib, so other listener types need an
                            // assembly-qualified name in the config.
                            if (t == null)
                            {
                                throw new InvalidOperationException(String.Format("type specified in config file is not found: {0}", type));
                            }

                            // The listener type must have a constructor taking (string
                            // initializeData, string name). A missing attribute is passed as an
                            // empty string.
                            object[] param = new object[] { iter.Current.GetAttribute("initializeData", string.Empty), iter.Current.GetAttribute("name", string.Empty) };

                            // instantiate listener as TraceListener
                            TraceListener t2 = (TraceListener)Activator.CreateInstance(t, param);
                            Trace.Listeners.Add(t2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Listeners added or removed before the failure stay in effect, because the loop
                // is not rolled back.
                Trace.WriteLine(string.Format("warning: failed to initialize logging: {0}", ex.Message), Settings.Category);
                Trace.TraceWarning("Exception stack trace suppressed: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Works out the config file name from the location of the assembly that holds FenroTia,
        /// e.g. "...\Agent.dll" gives "...\Agent.dll.config". Listeners are set up before
        /// ReadConfig, so messages written while reading the config can reach them.
        /// </summary>
        protected override void ReadConfigFile()
        {
            Trace.WriteLine("Settings::read_cs()", Settings.Category);
            try
            {
                string exePath = typeof(FenroTia).Assembly.Location;
                InitDiagnostic(String.Format("{0}.config", exePath));
                this.ReadConfig(exePath, Category);
            }
            catch (Exception ex)
            {
                // Errors are only traced, so the base class continues with whatever configuration
                // was loaded before the failure.
                Trace.WriteLine(string.Format("warning: read_config_file exception: {0}", ex.ToString()), Settings.Category);
            }
        }

        // Exchange Server 2025 = ExchangeServer 15.2.*
        // https://learn.microsoft.com/en-us/exchange/plan-and-deploy/post-installation-tasks/obtain-major-exchange-server-version-numbers-and-build-numbers
        public bool IsExchange2025
        {
            // First check: the role keys in order. A ConfiguredVersion string such as
            // "15.2.2562.17 (extra)" is cut to its first space-separated token, and a three-part
            // token gets ".0" added. The first role at or above 15.2.2562.0 returns true, while
            // roles below it, unparsable or absent, fall through. Second check: the Setup key,
            // where MsiProductMinor must equal 2 and MsiBuildMajor must be at least 2562. Registry
            // errors give false.
            get
            {
                try
                {
                    using (RegistryKey localMachine = Registry.LocalMachine)
                    {
                        Version minVersion = new Version(15, 2, 2562, 0);
                        string[] setupKeys = new string[]
                        {
                            @"SOFTWARE\Microsoft\ExchangeServer\v15\HubTransportRole",
                            @"SOFTWARE\Microsoft\ExchangeServer\v15\MailboxRole",
                            @"SOFTWARE\Microsoft\ExchangeServer\v15\EdgeTransportRole"
                        };

                        foreach (string setupKey in setupKeys)
                        {
                            using (RegistryKey key = OpenRegistryPathWowAware(localMachine, setupKey))
                            {
                                if (key == null)
                                {
                                    continue;
                                }

                                object rawValue = key.GetValue("ConfiguredVersion");
                                string configuredVersion = rawValue as string;
                                if (IsNullOrWhiteSpace(configuredVersion) == false)
                                {
                                    string trimmed = configuredVersion.Trim();
                                    string firstToken = trimmed.Split(new char[] { ' ' })[0];
                                    string[] segments = firstToken.Split(new char[] { '.' });
                                    // Version compares absent components as lower, so "15.2.2562"
                                    // without ".0" would compare below 15.2.2562.0. Padding the
                                    // token makes an exact match pass.
                                    if (segments.Length == 3)
                                    {
                                        firstToken = firstToken + ".0";
                                    }

                                    Version actual;
                                    if (TryParseVersion(firstToken, out actual))
                                    {
                                        if (actual >= minVersion)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }

                        using (RegistryKey key = OpenRegistryPathWowAware(localMachine, @"SOFTWARE\Microsoft\ExchangeServer\v15\Setup"))
                        {
                            if (key != null)
                            {
                                // Both values may be stored as a DWORD or as a string. A value
                                // that is missing or of another type leaves -1, and a string that
                                // fails to parse becomes 0, so either fails the check below.
                                int majorVersion = -1;
                                object rawMajor = key.GetValue("MsiProductMinor");
                                if (rawMajor is int)
                                {
                                    majorVersion = (int)rawMajor;
                                }
                                else if (rawMajor is string)
                                {
                                    int.TryParse((string)rawMajor, out majorVersion);
                                }

                                int buildVersion = -1;
                                object rawBuild = key.GetValue("MsiBuildMajor");
                                if (rawBuild is int)
                                {
                                    buildVersion = (int)rawBuild;
                                }
                                else if (rawBuild is string)
                                {
                                    int.TryParse((string)rawBuild, out buildVersion);
                                }

                                // Only the build field of minVersion is used here, e.g. minor 2
                                // with build 2562 passes and build 2561 fails.
                                if (majorVersion == 2 && buildVersion >= minVersion.Build)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("warning: IsExchange2025 detection failed: {0}", ex.Message), Settings.Category);
                }

                return false;
            }
        }

        /// <summary>
        /// Each call fetches a fresh remoted configuration object, so this reflects the current
        /// remote state rather than a cached copy.
        /// </summary>
        public System.Collections.ArrayList GetPerimeterIPList()
        {
            var conf = GetConfiguration();
            return conf.GetPerimeterIPsList();
        }

        public bool GetEDTNotperimetersmtp()
        {
            var conf = GetConfiguration();
            // The remote value is an integer switch. Only exactly 1 means true, and 0, 2 or -1 all
            // give false.
            return conf.GetEDTNotperimetersmtp() == 1;
        }

        /// <summary>
        /// Determines whether the agent should skip the legacy behavior of
        /// promoting responding SMTP recipients to Exchange (by setting
        /// RecipientType.Exchange). When true, Exchange recipient promotion
        /// is disabled and SMTP-only recipients are left unchanged.
        /// </summary>
        public bool DisableSmtpPromotionToEX
        {
            get
            {
                // A missing, blank or unrecognised value, or any error while reading it, gives
                // false, which leaves promotion enabled.
                return GetBoolAppSetting(DisableSmtpPromotionToExAppSettingKey, false);
            }
        }

        /// <summary>
        /// Controls whether SMTP recipients that are part of local-domain SMTP environment
        /// MAY be promoted to Exchange recipients.
        /// Default is 'false' which disables promotion for local domain SMTP recipients.
        /// </summary>
        public bool AllowLocalDomainSmtpPromotionToEX
        {
            get
            {
                // The current key is checked before the legacy one, so an explicit value under the
                // current key overrides the legacy key.
                return GetBoolAppSetting(
                    AllowLocalDomainSmtpPromotionToExAppSettingKey,
                    AllowInsecureLocalDomainSmtpPromotionToExLegacyAppSettingKey,
                    false);
            }
        }

        private bool GetBoolAppSetting(string key, bool defaultValue)
        {
            return GetBoolAppSetting(key, null, defaultValue);
        }

        /// <summary>
        /// Tries key and then legacyKey, in that order; a legacy key equal to key or blank is
        /// dropped. For each key, a missing, null or blank value in the loaded appSettings defers
        /// to product.config. Values accepted, ignoring case except for the digits: true/false,
        /// 1/yes/y, 0/no/n. An unrecognised value such as "maybe" moves on to the next key without
        /// checking product.config. Example: key="maybe" and legacyKey="Y" gives true. Any
        /// exception returns defaultValue.
        /// </summary>
        private bool GetBoolAppSetting(string key, string legacyKey, bool defaultValue)
        {
            try
            {
                // Ensure configuration loaded
                if (m_configuration == null)
                {
                    // Lazy load for properties read before the base class has initialised. A
                    // failing Init is ignored, and the null check below then returns the default.
                    try { this.Init(); } catch { }
                }

                if (m_configuration == null || m_configuration.AppSettings == null)
                {
                    return defaultValue;
                }

                ArrayList keys = new ArrayList();
                if (!IsNullOrWhiteSpace(key))
                {
                    keys.Add(key);
                }
                if (!IsNullOrWhiteSpace(legacyKey) && !legacyKey.Equals(key, StringComparison.Ordinal))
                {
                    keys.Add(legacyKey);
                }

                for (int i = 0; i < keys.Count; i++)
                {
                    string currentKey = keys[i] as string;
                    if (IsNullOrWhiteSpace(currentKey))
                    {
                        continue;
                    }

                    System.Configuration.KeyValueConfigurationElement el = m_configuration.AppSettings.Settings[currentKey];

                    // Standard machine.config operational values MAY be sparse or absent,
                    // MECS-managed values live in the installed product.config/SuitePath appSettings.
                    if (el == null || el.Value == null)
                    {
                        bool configValue;
                        if (!TryReadBoolFromInstalledProductConfig(currentKey, out configValue))
                        {
                            // The key is not in product.config either, so the next key is tried.
                            continue;
                        }
                        return configValue;
                    }

                    string raw = el.Value.Trim();
                    if (raw.Length == 0)
                    {
                        bool configValue;
                        if (!TryReadBoolFromInstalledProductConfig(currentKey, out configValue))
                        {
                            continue;
                        }
                        return configValue;
                    }

                    // Accept standard bool parsing first: "true" / "false"
                    bool b;
                    if (bool.TryParse(raw, out b))
                    {
                        return b;
                    }

                    // Accept common synonyms
                    if (raw == "1" || raw.Equals("yes", StringComparison.OrdinalIgnoreCase) || raw.Equals("y", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    if (raw == "0" || raw.Equals("no", StringComparison.OrdinalIgnoreCase) || raw.Equals("n", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
            }
            catch
            {
                // swallow/ignore and return default to preserve current behavior on errors
            }

            return defaultValue;
        }

        /// <summary>
        /// Candidate files in priority order: SettingsDir\product.config,
        /// ProductPath\Data\product.config, SuitePath\Antispam\Data\product.config, then
        /// SuitePath\data\product.config. The first existing file with a matching add element and a
        /// recognisable value decides the result. A file without the key, or with a blank or
        /// unparsable value, moves on to the next candidate.
        /// </summary>
        private bool TryReadBoolFromInstalledProductConfig(string key, out bool value)
        {
            // Callers must check the return value, because false is also what is returned when
            // nothing was found.
            value = false;

            try
            {
                if (m_configuration == null || m_configuration.AppSettings == null)
                {
                    return false;
                }

                ArrayList candidatePaths = new ArrayList();

                System.Configuration.KeyValueConfigurationElement settingsDirEl = m_configuration.AppSettings.Settings["SettingsDir"];
                if (settingsDirEl != null && settingsDirEl.Value != null)
                {
                    string settingsDir = settingsDirEl.Value.Trim();
                    if (settingsDir.Length > 0)
                    {
                        candidatePaths.Add(Path.Combine(settingsDir, "product.config"));
                    }
                }

                System.Configuration.KeyValueConfigurationElement productPathEl = m_configuration.AppSettings.Settings["ProductPath"];
                if (productPathEl != null && productPathEl.Value != null)
                {
                    string productPath = productPathEl.Value.Trim();
                    if (productPath.Length > 0)
                    {
                        candidatePaths.Add(Path.Combine(Path.Combine(productPath, "Data"), "product.config"));
                    }
                }

                System.Configuration.KeyValueConfigurationElement suitePathEl = m_configuration.AppSettings.Settings["SuitePath"];
                if (suitePathEl != null && suitePathEl.Value != null)
                {
                    string suitePath = suitePathEl.Value.Trim();
                    if (suitePath.Length > 0)
                    {
                        candidatePaths.Add(Path.Combine(Path.Combine(Path.Combine(suitePath, "Antispam"), "Data"), "product.config"));
                        candidatePaths.Add(Path.Combine(Path.Combine(suitePath, "data"), "product.config"));
                    }
                }

                // An exception while loading any candidate, such as malformed XML, reaches the
                // outer catch and ends the search, so later candidates are not tried.
                for (int i = 0; i < candidatePaths.Count; i++)
                {
                    string productConfigPath = candidatePaths[i] as string;
                    if (productConfigPath == null || productConfigPath.Length == 0)
                    {
                        continue;
                    }

                    if (!File.Exists(productConfigPath))
                    {
                        continue;
                    }

                    XPathDocument doc = LoadXPathDocument(productConfigPath);
                    XPathNavigator nav = doc.CreateNavigator();
                    XPathNavigator valueNode = null;
                    XPathNodeIterator addNodes = nav.Select("/appSettings/add");
                    while (addNodes.MoveNext())
                    {
                        // Key matching is ordinal and case-sensitive. Only the first add element
                        // with that key is used, even if later ones repeat it.
                        if (string.Equals(addNodes.Current.GetAttribute("key", string.Empty), key, StringComparison.Ordinal))
                        {
                            // Clone keeps a stable navigator on the matched node after the loop
                            // stops.
                            valueNode = addNodes.Current.Clone();
                            break;
                        }
                    }
                    if (valueNode == null)
                    {
                        continue;
                    }

                    string raw = valueNode.GetAttribute("value", string.Empty);
                    if (raw == null)
                    {
                        continue;
                    }

                    raw = raw.Trim();
                    if (raw.Length == 0)
                    {
                        continue;
                    }

                    bool parsed;
                    if (bool.TryParse(raw, out parsed))
                    {
                        value = parsed;
                        return true;
                    }

                    // Same synonyms as GetBoolAppSetting, so a value gives the same result in
                    // either source.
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
                // ignore standalone-runtime config fallback failures and preserve existing behavior
            }

            return false;
        }

        /// <summary>
        /// Depends on LoadComponents having registered IConfiguration as a remoting client type.
        /// The cast throws InvalidCastException if the returned object does not implement
        /// IConfiguration, and the callers above do not catch it.
        /// </summary>
        private static IConfiguration GetConfiguration()
        {
            RemotingActivator remAct = new RemotingActivator();
            return (IConfiguration)remAct.GetObject(typeof(IConfiguration));
        }
    }
}
