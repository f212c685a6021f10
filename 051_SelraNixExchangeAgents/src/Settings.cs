/*
 * Reads this agent's settings from a config file named after the module that holds
 * VelbeTiaFactory, or from the running executable's config if that file is absent. Init fills
 * ProductPath and SMTPTarPitDelay. ProductPath falls back first to a registry value and then to
 * the module's folder, and the delay is capped at 600 seconds. Any failure leaves the delay at 0
 * and the path set to the module folder or empty. Until Init runs, the path is empty and the delay
 * is 0.
 */
using System.Configuration;

namespace SelraNix.ExchangeAgents
{
    public class Settings
    {
        private string m_strProductPath = string.Empty;

        /// <summary>
        /// Upper bound in seconds for SMTPTarPitDelay; a configured 900 is clamped to 600.
        /// </summary>
        private const uint MaxSmtpTarPitDelayInSeconds = 600;

        private const string CATEGORY = "VelbeTia";

        public uint SMTPTarPitDelay { get; private set; }

        public string ProductPath
        {
            get
            {
                return m_strProductPath;
            }
        }

        private void ReadConfigFile()
        {
            try
            {
                System.Reflection.Assembly assembly = typeof(VelbeTiaFactory).Assembly;
                string strModule = assembly.ManifestModule.FullyQualifiedName;

                // For a module at C:\x\Agent.dll this gives C:\x\Agent.dll.config.
                string sysConfigPath = strModule + ".config";

                System.Configuration.Configuration Config;

                if (System.IO.File.Exists(sysConfigPath))
                {
                    var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = sysConfigPath };

                    Config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                }
                else
                {
                    // Falls back to the host process's own exe configuration, not this library's
                    // file.
                    Config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                }

                AppSettingsSection appSettings;

                appSettings = Config.AppSettings;

                // A missing key yields an empty string, which sends control into the registry and
                // folder fallbacks below.
                m_strProductPath = appSettings.Settings["ProductPath"] != null ?
                            appSettings.Settings["ProductPath"].Value
                            : string.Empty;

                if (string.IsNullOrEmpty(m_strProductPath))
                {
                    // No configured path: prefer the one recorded in the registry,
                    // fall back to this library's own folder.
                    try
                    {
                        using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine
                            .OpenSubKey(@"SOFTWARE\LANDETRO\MailEssentials"))
                        {
                            string registryPath = key != null ? key.GetValue("Path") as string : null;

                            if (!string.IsNullOrEmpty(registryPath))
                            {
                                m_strProductPath = registryPath;
                            }
                        }
                    }
                    catch
                    {
                        // registry not readable; fall back to the assembly folder
                    }

                    if (string.IsNullOrEmpty(m_strProductPath))
                    {
                        // GetDirectoryName returns null for a root path; the coalesce keeps the
                        // field non-null.
                        m_strProductPath = System.IO.Path.GetDirectoryName(strModule) ?? string.Empty;
                    }
                }

                try
                {
                    // A missing key makes the indexer return null, so .Value throws
                    // NullReferenceException and lands in the "not set" branch. Non-numeric or
                    // negative text throws a format or overflow exception and takes the general
                    // branch; both leave the delay at 0.
                    SMTPTarPitDelay = System.Convert.ToUInt32(appSettings.Settings["SMTPTarPitDelay"].Value);

                    if (SMTPTarPitDelay > MaxSmtpTarPitDelayInSeconds)
                    {
                        SMTPTarPitDelay = MaxSmtpTarPitDelayInSeconds;
                    }
                }
                catch (System.NullReferenceException e)
                {
                    // SMTPTarPitDelay setting is optional
                    System.Diagnostics.Trace.TraceWarning("Exception suppressed: {0}", new object[] { e });

                    System.Diagnostics.Trace.WriteLine("SMTPTarPitDelay value not set", CATEGORY);

                    SMTPTarPitDelay = 0;
                }
                catch (System.Exception e)
                {
                    System.Diagnostics.Trace.TraceWarning("Exception stack trace suppressed: {0}", new object[] { e });

                    System.Diagnostics.Trace.WriteLine(
                        string.Format("warning: reading SMTPTarPitDelay Exception: {0}", e.Message),
                        CATEGORY);

                    SMTPTarPitDelay = 0;
                }

                System.Diagnostics.Trace.WriteLine(
                    string.Format("Product path: {0}", m_strProductPath),
                    CATEGORY);

                System.Diagnostics.Trace.WriteLine(
                    string.Format("SMTP Tar Pit Delay: {0}", SMTPTarPitDelay),
                    CATEGORY);
            }
            catch (System.Exception e)
            {
                // Reached when opening the configuration fails; it recomputes the path from the
                // module folder, overwriting any value already read, and forces the delay to 0.
                System.Diagnostics.Trace.WriteLine(
                    "error: read_config_file exception: " + e,
                    CATEGORY);

                // this fallback path is last resort, set up what is needed anyway

                try
                {
                    System.Reflection.Assembly assembly = typeof(VelbeTiaFactory).Assembly;
                    string strModule = assembly.ManifestModule.FullyQualifiedName;

                    m_strProductPath = System.IO.Path.GetDirectoryName(strModule) ?? string.Empty;
                }
                catch
                {
                    // ignore all exceptions, we have done all we can
                    m_strProductPath = string.Empty;
                }

                SMTPTarPitDelay = 0;
            }
        }

        /// <summary>
        /// Each call rereads the configuration and overwrites both values.
        /// </summary>
        public void Init()
        {
            ReadConfigFile();
        }
    }
}
