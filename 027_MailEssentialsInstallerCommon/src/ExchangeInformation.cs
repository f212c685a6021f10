/*
 * Detects which Exchange Server version is installed and which roles it runs, for the installer.
 * Initialize builds two tables keyed by version: detection checks and role probes. It then runs
 * every detection check, and a match whose probe finds at least one role sets Version and
 * InstalledFeatures; a later match overwrites an earlier one. Checks read the registry through
 * Registry and service presence through OperatingSystemServices, so both must be set before
 * Initialize.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using MailEssentials.Logger;
using MailEssentials.Utilities;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Common
{
    public class ExchangeInformation : IExchangeInformation, IInitializable
    {
        private static readonly ILoggerEx Log = LogManager.GetLogger("ExchangeInformation");

        /// <summary>
        /// Native helper used only by the 2003 check, where any nonzero return is taken as
        /// detected.
        /// </summary>
        [DllImport("xs2knfo.dll")]
        private static extern int xs2knfo_setuphlp_ise2k3orlater();

        private class ExchangeMetadata
        {
            public ExchangeVersion Version { get; set; }

            public string ServerName { get; set; }

            public ExchangeFeatures InstalledFeatures { get; set; }
        }

        /// <summary>
        /// Version is NotInstalled (0) by default, so this stays false until Initialize records a
        /// version that matched with at least one role.
        /// </summary>
        public bool IsPresent
        {
            get
            {
                return (uint) Version != 0;
            }
        }

        public ExchangeVersion Version { get; private set; }

        public string ServerName { get; private set; }

        public ExchangeFeatures InstalledFeatures { get; private set; }

        public IRegistryServices Registry { get; set; }

        public IOperatingSystemServices OperatingSystemServices { get; set; }

        /// <summary>
        /// A role counts only when its Windows service is installed and its key exists under path
        /// in the 64-bit registry view. Any exception from either check is treated as absent.
        /// </summary>
        private bool IsExchangeRolePresent(string path, string role, string serviceName)
        {
            try
            {
                if (OperatingSystemServices.IsServiceInstalled(serviceName) &&
                    Registry.PathExists(RegistryHive.LocalMachine, Path.Combine(path, role), RegistryView.Registry64))
                {
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Adds one flag per passing probe and returns Unsupported (0) when none passes. The hub
        /// and edge transport probes share the MSExchangeTransport service and differ only by
        /// registry key, so both flags can be set together. FrontLineTransport and ManagementTools
        /// are never set here.
        /// </summary>
        private ExchangeFeatures GetInstalledExchangeFeatures(string path)
        {
            var features = ExchangeFeatures.Unsupported;

            if (IsExchangeRolePresent(path, "MailBoxRole", "MSExchangeIS"))
            {
                features |= ExchangeFeatures.Mailbox;
            }

            if (IsExchangeRolePresent(path, "HubTransportRole", "MSExchangeTransport"))
            {
                features |= ExchangeFeatures.Transport;
            }

            if (IsExchangeRolePresent(path, "EdgeTransportRole", "MSExchangeTransport"))
            {
                features |= ExchangeFeatures.EdgeTransport;
            }

            if (IsExchangeRolePresent(path, "UnifiedMessagingRole", "MSExchangeUM"))
            {
                features |= ExchangeFeatures.UnifiedMessaging;
            }

            if (IsExchangeRolePresent(path, "ClientAccessRole", "MSExchangeImap4"))
            {
                features |= ExchangeFeatures.ClientAccess;
            }

            Log.Info("Exchange Features: {0}", features);

            return features;
        }

        public void Initialize()
        {
            Log.Info("ExchangeInfo::Initialize() >>");
            // Resets first so a rerun starts from no version. It stays NotInstalled unless a
            // detection with a non-empty role set matches below.
            Version = ExchangeVersion.NotInstalled;
            // The 2013, 2016, 2019 and 2025 checks all share this key and tell versions apart by
            // its MsiProductMinor value.
            const string exchangserverpath = "SOFTWARE\\Microsoft\\ExchangeServer\\v15\\Setup";
            var detectroutines = new Dictionary<ExchangeVersion,Func<bool>>();
            var featuresroutines = new Dictionary<ExchangeVersion, Func<ExchangeFeatures>>();

            // --------------------------------------------------------
            detectroutines[ExchangeVersion.Exchange2003] = () =>
            {
                // The 2003 check always fails on 64-bit systems, and its roles are fixed to
                // Mailbox | Transport rather than probed.
                if (OperatingSystemServices.Is64BitEnvironment())
                {
                    Log.Info("ExchangeInfo:Detection:E2k3 - Is64bit? yes");
                    return false;
                }
                if (xs2knfo_setuphlp_ise2k3orlater() == 0)
                {
                    Log.Info("ExchangeInfo:Detection:E2k3 - Not Detected");
                    return false;
                }
                return true;
            };
            featuresroutines[ExchangeVersion.Exchange2003] = () =>
            {
                return ExchangeFeatures.Exchange2003Features;
            };
            // --------------------------------------------------------
            detectroutines[ExchangeVersion.Exchange2007] = () => Registry.PathExists(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Exchange\\v8.0", RegistryView.Registry64);
            featuresroutines[ExchangeVersion.Exchange2007] = () => GetInstalledExchangeFeatures("SOFTWARE\\Microsoft\\Exchange\\v8.0");
            // --------------------------------------------------------
            detectroutines[ExchangeVersion.Exchange2010] = () => Registry.PathExists(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\ExchangeServer\\v14", RegistryView.Registry64);
            featuresroutines[ExchangeVersion.Exchange2010] = () => GetInstalledExchangeFeatures("SOFTWARE\\Microsoft\\ExchangeServer\\v14");
            // --------------------------------------------------------
            detectroutines[ExchangeVersion.Exchange2013] = () => Registry.PathExists(RegistryHive.LocalMachine, exchangserverpath, RegistryView.Registry64) &&
                Registry.TryGetValue(RegistryHive.LocalMachine, exchangserverpath, "MsiProductMinor", out int v, RegistryView.Registry64) && v == 0;
            // MsiProductMinor values 0, 1 and 2 select 2013, 2016 and 2019. All three, plus 2025,
            // probe roles under the same v15 key.
            featuresroutines[ExchangeVersion.Exchange2013] = () => GetInstalledExchangeFeatures("SOFTWARE\\Microsoft\\ExchangeServer\\v15");
            // --------------------------------------------------------
            detectroutines[ExchangeVersion.Exchange2016] = () => Registry.PathExists(RegistryHive.LocalMachine, exchangserverpath, RegistryView.Registry64) &&
                Registry.TryGetValue(RegistryHive.LocalMachine, exchangserverpath, "MsiProductMinor", out int v, RegistryView.Registry64) && v == 1;
            featuresroutines[ExchangeVersion.Exchange2016] = () => GetInstalledExchangeFeatures("SOFTWARE\\Microsoft\\ExchangeServer\\v15");
            // --------------------------------------------------------
            detectroutines[ExchangeVersion.Exchange2019] = () => Registry.PathExists(RegistryHive.LocalMachine, exchangserverpath, RegistryView.Registry64) &&
                Registry.TryGetValue(RegistryHive.LocalMachine, exchangserverpath, "MsiProductMinor", out int v, RegistryView.Registry64) && v == 2;
            featuresroutines[ExchangeVersion.Exchange2019] = () => GetInstalledExchangeFeatures("SOFTWARE\\Microsoft\\ExchangeServer\\v15");
            // --------------------------------------------------------
            detectroutines[ExchangeVersion.Exchange2025] = () =>
            {
                // Exchange 2025 detection logic:
                // - Exchange 2025 reports MsiProductMinor = 2 (same as Exchange 2019)
                // - We must distinguish it by checking for a build number of at least 15.2.2562
                if (!Registry.PathExists(RegistryHive.LocalMachine, exchangserverpath, RegistryView.Registry64))
                {
                    return false;
                }

                if (!Registry.TryGetValue(RegistryHive.LocalMachine, exchangserverpath, "MsiProductMinor", out int v, RegistryView.Registry64))
                {
                    return false;
                }

                // First check: must be product version 2 (like Exchange 2019)
                if (v != 2)
                {
                    return false;
                }

                // Second check: verify the build is at least 15.2.2562
                // Try reading ConfiguredVersion from role paths
                var minVersion = new Version(15, 2, 2562, 0);
                // ConfiguredVersion is tried on each key in turn. The first value at or above the
                // minimum build returns true, and keys with missing, blank or unparsable values
                // are passed over.
                string[] rolePaths = {
                    "SOFTWARE\\Microsoft\\ExchangeServer\\v15\\HubTransportRole",
                    "SOFTWARE\\Microsoft\\ExchangeServer\\v15\\MailboxRole",
                    "SOFTWARE\\Microsoft\\ExchangeServer\\v15\\EdgeTransportRole"
                };

                foreach (var rolePath in rolePaths)
                {
                    if (Registry.TryGetValue(RegistryHive.LocalMachine, rolePath, "ConfiguredVersion", out string configuredVersion, RegistryView.Registry64))
                    {
                        if (!string.IsNullOrWhiteSpace(configuredVersion))
                        {
                            // Parse version like "15.2.2562.37 (Jun 09 2025 13:32:46)" -> "15.2.2562.37"
                            var versionPart = configuredVersion.Trim();
                            var spaceIndex = versionPart.Split(' ')[0];
                            var parts = spaceIndex.Split('.');
                            // The padding matters because a three-part Version has Revision -1 and
                            // compares below 15.2.2562.0. So "15.2.2562" would fail without ".0"
                            // and passes with it.
                            if (parts.Length == 3) // Only 3 parts, add .0
                            {
                                spaceIndex += ".0";
                            }

                            if (System.Version.TryParse(spaceIndex, out var installedVersion))
                            {
                                // For example, 15.2.2562.37 passes, while 15.2.1544.4 fails on the
                                // third component.
                                if (installedVersion >= minVersion)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                // Fallback: check MsiInstallPath and attempt to read assembly/file version
                if (Registry.TryGetValue(RegistryHive.LocalMachine, exchangserverpath, "MsiInstallPath", out string installPath, RegistryView.Registry64) && !string.IsNullOrEmpty(installPath))
                {
                    // Reached only when no role key gave a qualifying build. It reads the file
                    // version of the data assembly under MsiInstallPath\bin and parses it the same
                    // way; any exception from file access is treated as not detected.
                    try
                    {
                        var dataDll = Path.Combine(installPath, "bin", "Microsoft.Exchange.Data.dll");
                        if (File.Exists(dataDll))
                        {
                            var fvi = FileVersionInfo.GetVersionInfo(dataDll);
                            if (!string.IsNullOrWhiteSpace(fvi.FileVersion))
                            {
                                // "15.2.2562.37 (Jun 09 2025 13:32:46)" -> "15.2.2562.37"
                                var versionPart = fvi.FileVersion.Trim();
                                var spaceIndex = versionPart.Split(' ')[0];
                                var parts = spaceIndex.Split('.');
                                if (parts.Length == 3) // Only 3 parts, add .0
                                {
                                    spaceIndex += ".0";
                                }

                                if (System.Version.TryParse(spaceIndex, out var installedVersion))
                                {
                                    if (installedVersion >= minVersion)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    catch {}
                }

                return false;
            };
            featuresroutines[ExchangeVersion.Exchange2025] = () => GetInstalledExchangeFeatures("SOFTWARE\\Microsoft\\ExchangeServer\\v15");
            // --------------------------------------------------------

            foreach (var detectroutine in detectroutines)
            {
                // Every registered version is checked rather than stopping at the first match. An
                // exception from one check is logged and only that version is skipped.
                try
                {
                    if (!detectroutine.Value())
                    {
                        Log.Info("ExchangeInfo:: [{0}] not detected", detectroutine.Key);
                        continue;
                    }
                    Log.Info("Exchange version: {0}", detectroutine.Key);
                    // A detected version whose probe returns Unsupported is ignored, which leaves
                    // Version from any earlier match; a version without a probe entry is recorded
                    // alone. On a 15.2 build at or above 2562 both the 2019 and 2025 checks pass,
                    // so whichever is enumerated later ends up in Version.
                    if (featuresroutines.ContainsKey(detectroutine.Key))
                    {
                        var features = featuresroutines[detectroutine.Key]();
                        if ((int) features == 0)
                        {
                            continue;
                        }
                        InstalledFeatures = features;
                        Version = detectroutine.Key;
                    }
                    else
                    {
                        Version = detectroutine.Key;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception: {0}", ex);
                    continue;
                }
            }

            Log.Info("ExchangeInfo::Initialize() <<");
        }
    }
}
