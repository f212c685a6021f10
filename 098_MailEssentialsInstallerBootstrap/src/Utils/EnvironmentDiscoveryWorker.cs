/*
 * Runs environment discovery for the installer on a BackgroundWorker and records what it finds as
 * installer variables for later dialogs and install steps to read. The constructor resolves
 * services from the container and loads the dependency list from an embedded resource. Start
 * queues OnDoWork, and OnComplete logs any error, sets IsComplete and raises
 * EnvironmentDiscoveryComplete. For an Install action, OnDoWork sets the language, domain and
 * user-mode variables, then probes dependencies. It checks for a legacy-product migration before
 * an upgrade, and only one of the two paths runs; it then detects a cluster and looks for a newer
 * build. For any other action with full UI it only reloads the existing configuration. Legacy data
 * comes from registry values in the 32-bit view, Access databases over OLE DB, an INI-style file
 * and XML files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Xml;
using Microsoft.Clusters.COMAPI;
using Microsoft.Deployment.WindowsInstaller;
using FileAttributes = System.IO.FileAttributes;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using MailEssentials.Configuration;
using MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels;
using MailEssentials.Installer.Common;
using MailEssentials.Installer.Dependencies.Contracts;
using MailEssentials.Logger;
using MailEssentials.Utilities;
using MailEssentials.Utilities.Composition;
using MailEssentials.Utilities.NativeWrappers;
using MEC.Configuration.Base;
using IContainer = MailEssentials.Utilities.Composition.IContainer;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils
{
    public class EnvironmentDiscoveryWorker
    {
        /// <summary>
        /// Registry key for the legacy MSEC product. CheckProductMigration reads its Build and Path
        /// values from HKLM in the 32-bit view.
        /// </summary>
        private const string RegKeyMailSecurity = @"Software\LANDETRO\SelraNix\MailSecurity";
        /// <summary>
        /// Registry key holding use_local_smtp, read only on the upgrade path by
        /// DetermineSmtpServerType_Upgrade.
        /// </summary>
        private const string RegistryKeyMailEssentialsConfiguration = @"Software\LANDETRO\MailEssentials\Config";

        /// <summary>
        /// Kept after construction because OnDoWork passes it to Detect, and CheckForNewerBuilds
        /// and DetectCluster resolve further services from it on each call.
        /// </summary>
        private readonly IContainer _container;
        private readonly ILogger _log;
        private readonly IProductDependencies _requirements;
        private readonly IInstallerCore _installer;
        private readonly IRegistryServices _registry;

        /// <summary>
        /// Win32 call that reads one key from an INI-style file into buf and writes the dflt value
        /// when the section or key is missing. DetermineSmtpServerInstance_Migration uses it to
        /// read the SMTP instance from sinkadmin.exe.jdb.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern int GetPrivateProfileString(string section, string key, string dflt, StringBuilder buf, int nBufLen, string filename);

        public event EventHandler EnvironmentDiscoveryComplete;

        protected virtual void OnEnvironmentDiscoveryComplete()
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            var handler = EnvironmentDiscoveryComplete;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #region Private Methods
        /// <summary>
        /// Standard BackgroundWorker: DoWork runs on a thread-pool thread, and RunWorkerCompleted
        /// runs on the starting thread's synchronization context if it has one. Calling
        /// RunWorkerAsync again while it is busy throws InvalidOperationException.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();

        /// <summary>
        /// Handlers are attached here, before Start can be called. The dependency list is loaded
        /// synchronously, so a failure to load the embedded resource throws from the constructor
        /// rather than surfacing later as a worker error. When log is null, the container's ILogger
        /// is used.
        /// </summary>
        public EnvironmentDiscoveryWorker(EnvironmentDiscoveryViewModel vm, IContainer container, ILogger log = null)
        {
            _container = container;
            _worker.DoWork += OnDoWork;
            _worker.RunWorkerCompleted += OnComplete;
            IsComplete = false;
            _requirements = container.Resolve<IProductDependencies>();
            _installer = container.Resolve<IInstallerCore>();
            // Must complete before OnDoWork calls Detect on the same IProductDependencies
            // instance.
            _requirements.Load(AssemblyResourceManager.Load(Assembly.GetExecutingAssembly(), "Data/maininstall.dependencies.xml"));
            if (log == null)
                _log = container.Resolve<ILogger>();
            else
                _log = log;
            _registry = container.Resolve<IRegistryServices>();
        }

        /// <summary>
        /// False from construction until OnComplete runs. It becomes true even when OnDoWork threw,
        /// so it marks that discovery finished, not that it succeeded.
        /// </summary>
        public bool IsComplete { get; set; }

        /// <summary>
        /// Returns at once; the result arrives through EnvironmentDiscoveryComplete.
        /// </summary>
        public void Start()
        {
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// e.Error holds any exception that escaped OnDoWork. It is only logged, never rethrown, so
        /// listeners cannot tell a failed run from a successful one through this event.
        /// </summary>
        private void OnComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                _log.Error("Exception while checking env: {0}", e.Error);
            IsComplete = true;
            OnEnvironmentDiscoveryComplete();
        }

        /// <summary>
        /// Everything runs on the worker thread, and any exception not caught inside a helper ends
        /// the whole run. That skips later steps such as DetectCluster and CheckForNewerBuilds, and
        /// OnComplete receives the exception.
        /// </summary>
        private void OnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            _log.Info("EnvDiscoWorker::OnDoWork() >>");
            //Set the default qs language.
            string languageName = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
            // TwoLetterISOLanguageName gives codes such as "en" or "de", taken from the OS install
            // culture rather than the current user's culture.
            _installer.SetStringVariable("QS_LANGUAGE", languageName);

            // ADEXISTS and AD always receive the same value, 1 when joined and 0 otherwise.
            bool isJoinedToDomain = NetworkManagement.IsJoinedToDomain();

            //check whether computer is in a domain, if so see if it's found in AD.
            if (isJoinedToDomain)
            {
                _installer.SetIntegerVariable("ADEXISTS", 1);
                _installer.SetIntegerVariable("AD", 1); // enable domain
            }
            else
            {
                _installer.SetIntegerVariable("ADEXISTS", 0);
                _installer.SetIntegerVariable("AD", 0); // disable domain
            }
            //If the user mode property has not been loaded from registry, based on domain discovery we'll set it's right value
            long usermode;
            // A nonzero USERMODE loaded earlier is kept. Only a missing value or 0 is replaced: 1
            // on a domain-joined machine, 2 otherwise. For example, a workgroup machine with no
            // stored USERMODE ends up with 2.
            if (!_installer.TryGetIntegerVariable("USERMODE", out usermode) || usermode == 0)
            {
                _log.Info("User mode not found or not loaded from registry, setting it to: {0}", isJoinedToDomain ? 1 : 2);
                // USERMODE_WIN_AD = 1 : specifies the Windows AD usermode (client computer is joined to domain)
                _installer.SetIntegerVariable("USERMODE", isJoinedToDomain ? 1 : 2);
            }
            // Only a fresh Install action runs the legacy-product checks, dependency detection,
            // cluster detection and the newer-build lookup.
            if (_installer.LaunchConfiguration.Action == LaunchAction.Install)
            {
                // Uses the dependency list loaded in the constructor, and receives the container
                // so each check can resolve what it needs.
                _requirements.Detect(_container);

                //Check for Migration : Only for Install
                //Migration will super seed upgrade as a lesser of 2 evils - confusing users otherwise
                if (CheckProductMigration())
                {
                    // Must run after CheckProductMigration, which sets MESISORWASINSTALLED,
                    // MSECISORWASINSTALLED and the LEGACY_*INSTALLDIR variables this method reads.
                    DetermineSmtpServerInstance_Migration();
                    string mailEssentialsInstallDir;
                    if (_installer.TryGetStringVariable("LEGACY_MESINSTALLDIR", out mailEssentialsInstallDir))
                    {
                        // On the migration path the sync database lives under Data in the legacy
                        // install directory; on the upgrade path below it lives under
                        // Antispam\Data.
                        var mestrxDbPath = Path.Combine(mailEssentialsInstallDir, "Data", "mestrx.mdb");
                        // The && stops a missing file from being opened. An error opening or
                        // querying an existing database is not caught here and ends discovery.
                        if (File.Exists(mestrxDbPath) && IsSyncAgentEnabled(mestrxDbPath))
                            _installer.SetIntegerVariable("UI.SHOWSYNCAGENTWARNING", 1);
                    }
                }
                else if (CheckForUpgrade())
                {
                    // CheckForUpgrade is reached only when CheckProductMigration returned false,
                    // including when it found an unsupported legacy product and set
                    // UNSUPPORTED_GFIPRODUCTSDETECTED.
                    DetermineSmtpServerType_Upgrade();
                    DetermineSmtpServerInstance_Upgrade();
                    string installDir = _installer.GetStringVariable("INSTALLDIR");
                    // Loads admin email, serial key, domains, quarantine, reporting, DKIM, SpamTag
                    // and remote AD settings from the installed configuration into variables.
                    LoadConfigurationData(installDir);
                    var mestrxDbPath = Path.Combine(installDir, @"Antispam\Data", "mestrx.mdb");

                    if (File.Exists(mestrxDbPath) && IsSyncAgentEnabled(mestrxDbPath))
                        _installer.SetIntegerVariable("UI.SHOWSYNCAGENTWARNING", 1);
                }
                // Runs for every Install action, whether migration, upgrade or neither was
                // detected.
                DetectCluster();
                _log.Info("Checking for newer builds ...");
                CheckForNewerBuilds();
            }
            else if (_installer.LaunchConfiguration.DisplayLevel == Display.Full)
            {
                // For non-install actions with full UI, only the existing configuration is loaded.
                // Silent or passive runs skip discovery of configuration altogether.
                string installDir = _installer.GetStringVariable("INSTALLDIR");
                LoadConfigurationData(installDir);
            }
            _log.Info("EnvDiscoWorker::OnDoWork() <<");
        }

        /// <summary>
        /// Reads the mestrxsvc table and decides from its first row only: the loop returns on the
        /// first Read, and an empty table gives false. int.Equals(object) is true only for a boxed
        /// Int32 equal to 1, so a row with master_enabled = 1 or slave_enabled = 1 stored as Int32
        /// gives true. Values of any other type compare false.
        /// </summary>
        private static bool IsSyncAgentEnabled(string mestrxDbPath)
        {
            using (var connection = DbHelper.OpenDatabaseConnection(mestrxDbPath))
            {
                using (var command = connection.CreateCommand())
                {
                    // Exceptions from opening the database or running this query are not caught
                    // here and propagate to the caller.
                    command.CommandText = "SELECT [master_enabled],[slave_enabled] FROM [mestrxsvc]";
                    using (var r = command.ExecuteReader())
                    {
                        if (r != null)
                            while (r.Read())
                                return 1.Equals(r["master_enabled"]) || 1.Equals(r["slave_enabled"]);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets NEWER_BUILD_ID and NEWER_BUILD_KB only when a release was found and its build is
        /// strictly greater than LANDETRO_BUILD_ID. For example, current 500 and latest 510 sets
        /// both; latest 500 sets neither. If TryGetLatestRelease fails, both variables are left as
        /// they were.
        /// </summary>
        internal void CheckForNewerBuilds()
        {
            _log.Info("CheckForNewerBuilds >>");
            IVersionChecker versionChecker = _container.Resolve<IVersionChecker>();
            long currentBuild = _installer.GetIntegerVariable("LANDETRO_BUILD_ID");
            _log.Info("CheckForNewerBuilds::Current Build ID: {0}", currentBuild);
            Release latest;
            if (versionChecker.TryGetLatestRelease(out latest) && latest.Build > currentBuild)
            {
                _log.Info("CheckForNewerBuilds::Newer Build ID: {0}", latest.Build);
                _installer.SetIntegerVariable("NEWER_BUILD_ID", (long)latest.Build);
                _installer.SetStringVariable("NEWER_BUILD_KB", latest.KB);
            }
            _log.Info("CheckForNewerBuilds <<");
        }

        /// <summary>
        /// Decides whether this install is an upgrade of the current product. First it checks
        /// whether either the x86 or the x64 main package has a related package with a MajorUpgrade
        /// or MinorUpdate operation. Failing that, it falls back to looking for known config
        /// databases under INSTALLDIR. When an upgrade is found it also sets ISUPGRADE and, if the
        /// old major version is known, ISMAJORUPGRADE.
        /// </summary>
        private bool CheckForUpgrade()
        {
            _log.Info("Checking for Upgrades ... ");
            bool performingUpgrade = false;

            RelatedOperation relatedOperation;
            // Both architectures are checked independently, and either one alone is enough to set
            // performingUpgrade.
            if (_installer.Packages["maininstall.x86"].RelatedPackageDetected)
            {
                relatedOperation = _installer.Packages["maininstall.x86"].RelatedPackage.Operation;
                if (relatedOperation == RelatedOperation.MajorUpgrade || relatedOperation == RelatedOperation.MinorUpdate)
                    performingUpgrade = true;
            }
            if (_installer.Packages["maininstall.x64"].RelatedPackageDetected)
            {
                relatedOperation = _installer.Packages["maininstall.x64"].RelatedPackage.Operation;
                if (relatedOperation == RelatedOperation.MajorUpgrade || relatedOperation == RelatedOperation.MinorUpdate)
                    performingUpgrade = true;
            }

            if (!performingUpgrade)
            {
                //Check for previous ME installations through different criteria (i.e. check for the config files in MES nstall dir*/
                string installDir = _installer.GetStringVariable("INSTALLDIR");
                // An empty or missing INSTALLDIR is the only case where this fallback writes
                // ISUPGRADE = 0. When the file checks below fail, ISUPGRADE is left unchanged.
                if (string.IsNullOrEmpty(installDir))
                {
                    _installer.SetIntegerVariable("ISUPGRADE", 0);
                    return false;
                }

                _log.Info("DetermineUpgrade: MailEssentials detected (via registry/heuristics). INSTALLDIR: {0}", installDir);
                // All four must hold. For example, a directory with config.mdb and
                // EmailSecurity\Data\avapicfg.mdb but no AntiSpam\config.mdb is not treated as an
                // upgrade.
                performingUpgrade = Directory.Exists(installDir) &&
                                    File.Exists(Path.Combine(installDir, "config.mdb")) &&
                                    File.Exists(Path.Combine(installDir, @"EmailSecurity\Data\avapicfg.mdb")) &&
                                    File.Exists(Path.Combine(installDir, @"AntiSpam\config.mdb"));
            }
            else
            {
                _log.Info("DetermineUpgrade: MailEssentials detected (via AppSearch)");
            }

            if (performingUpgrade)
            {
                _installer.SetIntegerVariable("ISUPGRADE", 1);

                //Compare Major Versions to know if it's a major upgrade or not
                long oldMajorVersion;
                // ISMAJORUPGRADE is set only when OLD_MEC_MAJORVER exists. For example, old major
                // 20 with bundle version 21.0 gives 1, and old major 21 gives 0. If reading
                // WixBundleVersion throws, the upgrade is treated as major (1).
                if (_installer.TryGetIntegerVariable("OLD_MEC_MAJORVER", out oldMajorVersion))
                {
                    try
                    {
                        Version newVersion = _installer.GetVersionVariable("WixBundleVersion");
                        if (oldMajorVersion < newVersion.Major)
                        {
                            _installer.SetIntegerVariable("ISMAJORUPGRADE", 1);
                        }
                        else
                        {
                            _installer.SetIntegerVariable("ISMAJORUPGRADE", 0);
                        }
                    }
                    catch
                    {
                        _installer.SetIntegerVariable("ISMAJORUPGRADE", 1);
                    }
                }
            }
            return performingUpgrade;
        }

        /// <summary>
        /// Looks for older installations of the legacy MES and MSEC products through
        /// installed-product upgrade codes, registry values and the version rows of their Access
        /// databases. Any unsupported finding wins: it sets UNSUPPORTED_GFIPRODUCTSDETECTED and
        /// returns false even if a supported product was also found. Otherwise a supported MES sets
        /// MESISORWASINSTALLED, a supported MSEC sets MSECISORWASINSTALLED, and either one sets the
        /// migration flags and returns true. Along the way it records legacy paths and quarantine
        /// stores for later steps.
        /// </summary>
        private bool CheckProductMigration()
        {
            _log.Info("EnvDiscoWorker::CheckProductMigration() >>");
            bool migrationPossible = false, unsupportedBuildDetected = false;
            bool detectedMes = false, mailessentialsError = false;

            const string meSds2010GuidWix = "{D80BB6ED-2B97-44C0-825F-B89BB7FCAACC}";
            // GetRelatedProducts enumerates installed products that share the given upgrade code;
            // only the first one found is examined.
            ProductInstallation meSds2010 = ProductInstallation.GetRelatedProducts(meSds2010GuidWix).FirstOrDefault();
            if (meSds2010 != null)
            {
                // Major version 12 and above counts as supported MES, and anything lower marks an
                // MES error. For example, 11.x skips the MES registry heuristics below and ends in
                // the unsupported result.
                if (meSds2010.ProductVersion.Major >= 12)
                {
                    _log.Info("Detected Supported MES version [{0}]", meSds2010.ProductVersion.Major);
                    detectedMes = true;
                }
                else
                {
                    _log.Info("Detected Unsupported MES version [{0}]", meSds2010.ProductVersion.Major);
                    mailessentialsError = true;
                }
            }

            // The key is an upgrade code to look up; the value says whether finding it permits
            // migration (true) or marks an unsupported build (false).
            var messages = new Dictionary<string, bool>
            {
                {"{F731BBDE-6C74-4099-81D6-58CD80BC8138}",false},
                {"{5E1493DE-30BE-46F9-9BE2-343F3C29DF79}",false},
                {"{1CB98763-9FD3-4018-8EAA-C117CAA63F4F}",true},        //MSBL 78 or 74 uninstall strings
                {"{A13FF006-3273-45C3-9A23-C2701C487C93}",true},        //MSBL 80 or 82 uninstall strings
            };

            // The first upgrade code found decides the outcome and ends the loop, so a later entry
            // is never checked once an earlier one matches.
            foreach (var message in messages)
            {
                bool found = ProductInstallation.GetRelatedProducts(message.Key).Any();
                if (found)
                {
                    if (message.Value)
                    {
                        migrationPossible = true;
                        break;
                    }
                    unsupportedBuildDetected = true;
                    break;
                }
            }

            var detectedLandetroProductBuilds = new List<string>();
            // The MSEC heuristics run only when no unsupported upgrade code was found. Neither
            // this block nor the MES one below checks whether an earlier step already found
            // something supported.
            if (!unsupportedBuildDetected)
            {
                _log.Info("Heuristical detection of MailSecurity");
                // Check for installed versions of mailsec 2008 and later heuristically
                long detectedMsecBuild = 0;
                string valueString = null;

                if (_registry.TryGetValue(RegistryHive.LocalMachine, RegKeyMailSecurity, "Build", out detectedMsecBuild, RegistryView.Registry32))
                {
                    // a version of mailsec 2008 is installed

                    const int unsupported = 20080614;

                    // check if unsupported version is installed

                    if (detectedMsecBuild > unsupported)
                    {
                        // Only builds strictly greater than 20080614 are supported; 20080614
                        // itself and anything lower take the unsupported branch and add a line to
                        // detectedLandetroProductBuilds.
                        _log.Info("A supported build of MailSecurity detected (build: {0})", detectedMsecBuild);
                        migrationPossible = true;
                        // Builds from 20080615 through 20090101 inclusive also set
                        // ASK_FOR_QUARUPDATE and QSSUPGRADENEED. For example, build 20081201 is
                        // supported and sets both flags, while 20090102 sets neither.
                        if (detectedMsecBuild <= 20090101) // msec build of Q4 2008
                        {
                            _installer.SetIntegerVariable("ASK_FOR_QUARUPDATE", 1);
                            _installer.SetIntegerVariable("QSSUPGRADENEED", 1);
                        }
                    }
                    else
                    {
                        _log.Info("An unsupported build of MailSecurity detected (build: {0})", detectedMsecBuild);
                        unsupportedBuildDetected = true;
                        detectedLandetroProductBuilds.Add(string.Format("LANDETRO MailSecurity (build: {0})", detectedMsecBuild));
                    }
                }

                // Read whether or not Build was found. LEGACY_MSCINSTALLDIR is set only when the
                // directory exists, but valueString keeps the registry path either way, so the
                // database and quarantine checks below still run and their File and Directory
                // checks fail for a missing folder.
                if (_registry.TryGetValue(RegistryHive.LocalMachine, RegKeyMailSecurity, "Path", out valueString, RegistryView.Registry32))
                {
                    var dirMailSec = new DirectoryInfo(valueString);
                    if (dirMailSec.Exists)
                    {
                        _log.Info("Legacy MSEC InstallPath: '{0}'", valueString);
                        _installer.SetStringVariable("LEGACY_MSCINSTALLDIR", valueString);
                    }
                }
                else
                {
                    _log.Info("Legacy MSEC InstallPath: '{0}' [NotFound]", valueString);
                    valueString = null;
                }

                if (!string.IsNullOrEmpty(valueString))
                {
                    var avapicfg = Path.Combine(valueString, @"Data\avapicfg.mdb");
                    if (File.Exists(avapicfg))
                    {
                        _log.Info("Opening EmailSecurity Config Db - {0}", avapicfg);
                        using (OleDbConnection legacyEs = DbHelper.OpenDatabaseConnection(avapicfg))
                        using (OleDbCommand cmd = legacyEs.CreateCommand())
                        {
                            cmd.CommandText = "SELECT [version] FROM [tb_version_info] WHERE [id]='versioninfo'";
                            // ExecuteScalar returns null when no row matches, which the
                            // IsNullOrEmpty check below then skips. A value that is not a string,
                            // including DBNull, makes this cast throw, and that exception is not
                            // caught in this method.
                            string esVer = (string)cmd.ExecuteScalar();

                            // The database version is consulted only when the registry build gave
                            // no verdict either way; AVAPICFG_VERSION is recorded only in that
                            // case.
                            if (!migrationPossible && !unsupportedBuildDetected && !string.IsNullOrEmpty(esVer))
                            {
                                _installer.SetStringVariable("AVAPICFG_VERSION", esVer);
                                try
                                {
                                    var tmpVer = Convert.ToInt32(esVer);
                                    // Strictly greater than 20070510 is supported; for example
                                    // 20070511 allows migration and 20070510 is unsupported. Text
                                    // that cannot be converted is logged and gives no verdict.
                                    if (tmpVer > 20070510)
                                    {
                                        _log.Info("EmailSecurity db version is within supported range ({0})", tmpVer);
                                        migrationPossible = true;
                                    }
                                    else
                                    {
                                        _log.Info("EmailSecurity db version is NOT WITHIN supported range ({0})", tmpVer);
                                        unsupportedBuildDetected = true;
                                        detectedLandetroProductBuilds.Add(string.Format("LANDETRO MailSecurity (unknown build/invalid configuration ({0}))", tmpVer));
                                    }
                                }
                                catch (Exception) { _log.Info("Could not convert EmailSecurity db version to a number [{0}]", esVer); }
                            }
                        }
                    }

                    //check msec quarstore path
                    string msecQuars = Path.Combine(valueString, @"QuarStoreFB");
                    // The QuarStoreFB folder under the legacy MSEC path, when present, becomes
                    // both MALWARE_QUARSTORE and MALWARE_QUARSTOREDIR.
                    if (Directory.Exists(msecQuars))
                    {
                        _installer.SetStringVariable("MALWARE_QUARSTORE", msecQuars);
                        _installer.SetStringVariable("MALWARE_QUARSTOREDIR", msecQuars);
                    }
                }
            }

            // check for MEC installation
            if (!mailessentialsError)
            {
                _log.Info("Heuristical detection of MailEssentials");
                // Both flags are reset for each key that exists, so after the loop they describe
                // only the last existing key examined.
                bool build014Info = false, buildPathInfo = false;
                long detectedMesBuild = 0;
                string valueString = null;

                // Build 14 introduces Path key
                string[] meRegKeys = { "SOFTWARE\\LANDETRO\\ME15", "SOFTWARE\\LANDETRO\\ME14", "SOFTWARE\\LANDETRO\\ME12", "SOFTWARE\\LANDETRO\\ME11", "SOFTWARE\\LANDETRO\\ME10", "SOFTWARE\\LANDETRO\\ME9", "SOFTWARE\\LANDETRO\\ME8" };

                // Keys are probed in the listed order. The loop stops at the first key that has
                // both a Build value and a Path pointing to an existing directory; otherwise it
                // moves on to the next key.
                foreach (var regKeyMe in meRegKeys)
                {
                    if (_registry.PathExists(RegistryHive.LocalMachine, regKeyMe, RegistryView.Registry32))
                    {
                        build014Info = false;
                        buildPathInfo = false;
                        if (_registry.TryGetValue(RegistryHive.LocalMachine, regKeyMe, "Build", out detectedMesBuild, RegistryView.Registry32))
                        {
                            _log.Info("MES Build: {0}", detectedMesBuild);
                            build014Info = true;
                        }

                        if (_registry.TryGetValue(RegistryHive.LocalMachine, regKeyMe, "Path", out valueString, RegistryView.Registry32))
                        {
                            var dirMailEss = new DirectoryInfo(valueString);
                            if (dirMailEss.Exists)
                            {
                                _log.Info("MES InstallPath: '{0}'", valueString);
                                _installer.SetStringVariable("LEGACY_MESINSTALLDIR", valueString);
                                buildPathInfo = true;
                            }
                            else
                            {
                                _log.Info("MES InstallPath: '{0}' [NotFound]", valueString);
                            }
                        }
                        if (buildPathInfo && build014Info)
                            break;
                    }
                }

                if (build014Info)
                {
                    // Only builds strictly greater than 20060308 are supported.
                    const long unsupported = 20060308;

                    // check if unsupported version is installed
                    // earlier than march, 2006. Not possible to find the real
                    // build number, so do alternative checking
                    if (detectedMesBuild > unsupported)
                    {
                        _log.Info("Supported legacy MailEssentials detected (build: {0})", detectedMesBuild);
                        detectedMes = true;
                    }
                    else
                    {
                        _log.Info("Unsupported legacy MailEssentials detected (build: {0})", detectedMesBuild);
                        mailessentialsError = true;
                        detectedLandetroProductBuilds.Add(string.Format("LANDETRO MailEssentials (build: {0})", detectedMesBuild));
                    }
                    // Applies to supported and unsupported builds alike: any build up to and
                    // including 20091123 sets NOTIFY_QUAR_LOCATIONS = 0.
                    if (detectedMesBuild <= 20091123)
                        _installer.SetIntegerVariable("NOTIFY_QUAR_LOCATIONS", 0);
                }

                // buildPathInfo guarantees valueString is the existing directory read from the
                // last key examined.
                if (buildPathInfo && !mailessentialsError)
                {
                    string legacyAsDbPath = Path.Combine(valueString, "config.mdb");
                    if (!string.IsNullOrEmpty(legacyAsDbPath) && File.Exists(legacyAsDbPath))
                    {
                        _log.Info("Opening Antispam Config Db - {0}", legacyAsDbPath);
                        using (OleDbConnection legacyAs = DbHelper.OpenDatabaseConnection(legacyAsDbPath))
                        using (OleDbCommand cmd = legacyAs.CreateCommand())
                        {
                            cmd.CommandText = "SELECT [version] FROM [version_info] WHERE [id]=1";
                            // Same result as the MSEC query: null when no row matches, and the
                            // string cast throws for DBNull or a non-text value.
                            string asDbVersion = (string)cmd.ExecuteScalar();

                            // Recorded before the value is checked, so it is written even when
                            // empty.
                            _installer.SetStringVariable("ASCFGB_VERSION", asDbVersion);

                            if (!string.IsNullOrEmpty(asDbVersion))
                            {
                                // Unlike the MSEC check, this conversion is not wrapped.
                                // Non-numeric text throws FormatException, which ends
                                // CheckProductMigration and the rest of OnDoWork.
                                var tmpVer = Convert.ToInt32(asDbVersion);
                                // This bound is inclusive: 20050215 is supported and 20050214 is
                                // not.
                                if (tmpVer >= 20050215)
                                {
                                    _log.Info("Antispam db version is within supported range ({0})", tmpVer);
                                    detectedMes = true;
                                }
                                else
                                {
                                    _log.Info("Antispam db version is NOT WITHIN supported range ({0})", tmpVer);
                                    mailessentialsError = true;
                                    detectedLandetroProductBuilds.Add(string.Format("LANDETRO MailEssentials (unknown build/invalid configuration ({0}))", tmpVer));
                                }
                            }
                        }
                    }
                    else
                    {
                        _log.Info("Antispam Config Db does not exist - {0}", legacyAsDbPath);
                        // A missing config.mdb clears detectedMes even when the registry build was
                        // judged supported, so that MES install is not counted for migration.
                        detectedMes = false;
                    }

                    // check as quarantine store path
                    string asQuars = Path.Combine(valueString, "Quarantine");
                    if (Directory.Exists(asQuars))
                    {
                        _installer.SetStringVariable("ANTISPAM_QUARSTORE", asQuars);
                        _installer.SetStringVariable("ANTISPAM_QUARSTOREDIR", asQuars);
                    }
                }
            }

            // When this returns false, OnDoWork falls through to CheckForUpgrade.
            if (mailessentialsError || unsupportedBuildDetected)
            {
                _log.Info("Trying to upgrade from unsupported version(s), populating dialog");

                _installer.SetIntegerVariable("UNSUPPORTED_GFIPRODUCTSDETECTED", 1);
                _log.Info("EnvDiscoWorker::CheckProductMigration() <<");
                return false;
            }

            if (detectedMes)
            {
                _log.Info("Migrating from an old MailEssentials version");
                _installer.SetIntegerVariable("MESISORWASINSTALLED", 1);
            }
            if (migrationPossible)
            {
                _log.Info("Migrating from an old MailSecurity installation");
                _installer.SetIntegerVariable("MSECISORWASINSTALLED", 1);
            }

            // All three migration variables receive the same value whenever at least one supported
            // legacy product was found.
            if (migrationPossible || detectedMes)
            {
                _installer.SetIntegerVariable("PRODUCTMIGRATION", 1);
                _installer.SetIntegerVariable("DO_PRODUCTMIGRATION", 1);
                _installer.SetIntegerVariable("DO_PRODUCTMIGRATION2", 1);
                _log.Info("Doing product migration from old MES and/or MSEC and/or ZENVIVIO");
                _log.Info("EnvDiscoWorker::CheckProductMigration() <<");
                return true;
            }

            _log.Info("EnvDiscoWorker::CheckProductMigration() <<");
            return false;
        }

        /// <summary>
        /// A missing use_local_smtp value defaults to 0; the result is always written to
        /// USE_LOCAL_SMTP.
        /// </summary>
        private void DetermineSmtpServerType_Upgrade()
        {
            int useLocalSmtp;
            if (!_registry.TryGetValue(RegistryHive.LocalMachine, RegistryKeyMailEssentialsConfiguration, "use_local_smtp", out useLocalSmtp, RegistryView.Registry32))
                useLocalSmtp = 0;
            _installer.SetIntegerVariable("USE_LOCAL_SMTP", useLocalSmtp);
        }

        /// <summary>
        /// For an upgrade, reads the SMTP virtual server instance from the installed avapicfg.mdb
        /// and stores it in SMTPSERVER as a decimal string. Every failure is only logged and leaves
        /// SMTPSERVER as it was. A missing file, no matching row, or a value that is not Int32
        /// (which makes the cast throw into the inner catch) all end that way.
        /// </summary>
        private void DetermineSmtpServerInstance_Upgrade()
        {
            try
            {
                string installDir;
                if (_installer.TryGetStringVariable("INSTALLDIR", out installDir))
                {
                    string avapicfgdbPath = Path.Combine(installDir, @"EmailSecurity\Data\avapicfg.mdb");
                    if (File.Exists(avapicfgdbPath))
                    {
                        using (var conn = DbHelper.OpenDatabaseConnection(avapicfgdbPath))
                        using (var command = conn.CreateCommand())
                        {
                            command.CommandText = "SELECT [smtpsvcinstance] FROM [tb_general] WHERE [id]='<General>'";
                            try
                            {
                                OleDbDataReader sqlReader = command.ExecuteReader();
                                if (sqlReader != null && sqlReader.Read())
                                {
                                    // The (int) cast succeeds only when the column holds a boxed
                                    // Int32.
                                    var mesbinding = (int)sqlReader["smtpsvcinstance"];
                                    _log.Info("Selected Smtp Instance info discovered [{0}]", mesbinding);
                                    _installer.SetStringVariable("SMTPSERVER", mesbinding.ToString());
                                    return;
                                }
                            }
                            catch (Exception) { _log.Info("Could not read smtpsvc instance value for ME2012"); }
                        }
                    }
                    else
                    {
                        _log.Info("Could not find ME2012 smtp instance info, fallback to default");
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warn("DetermineSmtpServerInstance_Upgrade failed. Error : {0}", ex);
            }
        }

        /// <summary>
        /// Works out SMTPSERVER after a migration from two sources. The MES instance comes from the
        /// outboundsink/Instance entry in sinkadmin.exe.jdb, and the MSEC instance comes from
        /// avapicfg.mdb. -1 marks an instance that is unknown or was not read.
        /// </summary>
        private void DetermineSmtpServerInstance_Migration()
        {
            int mesbinding = -1;
            int msecbinding = -1;

            long mesWasInstalled = 0;
            bool oldMesVseFound = _installer.TryGetIntegerVariable("MESISORWASINSTALLED", out mesWasInstalled) && mesWasInstalled == 1;
            long msecWasInstalled = 0;
            bool oldMscVseFound = _installer.TryGetIntegerVariable("MSECISORWASINSTALLED", out msecWasInstalled) && msecWasInstalled == 1;

            string installDir;


            if (oldMesVseFound && _installer.TryGetStringVariable("LEGACY_MESINSTALLDIR", out installDir))
            {
                // check smtp server instance of legacy MailEssentials
                string legacyES = Path.Combine(installDir, @"sinkadmin.exe.jdb");

                if (File.Exists(legacyES))
                {
                    var sb = new StringBuilder(50);
                    // The default "1" is written when the section or key is missing, so an
                    // existing file without the entry yields instance 1. The buffer holds at most
                    // 50 characters, including the terminator.
                    GetPrivateProfileString("outboundsink", "Instance", "1", sb, sb.Capacity, legacyES);

                    if (!int.TryParse(sb.ToString(), out mesbinding))
                    {
                        _log.Info("Could not convert smtpsvc instance value to a number [{0}]", sb);
                        mesbinding = -1;
                    }
                }
            }

            string valueString;
            if (oldMscVseFound && _installer.TryGetStringVariable("LEGACY_MSCINSTALLDIR", out valueString))
            {
                // check smtp server instance of legacy mailsec
                string legacyES = Path.Combine(valueString, @"Data\avapicfg.mdb");

                if (File.Exists(legacyES))
                {
                    using (var conn = DbHelper.OpenDatabaseConnection(legacyES))
                    using (var command = conn.CreateCommand())
                    {
                        // Only the query and the read are inside the try. An error opening this
                        // database propagates out of the method and ends OnDoWork.
                        command.CommandText = "SELECT [smtpsvcinstance] FROM [tb_general] WHERE [id]='<General>'";
                        try
                        {
                            OleDbDataReader sqlQueryReader = command.ExecuteReader();
                            if (sqlQueryReader != null && sqlQueryReader.Read())
                            {
                                msecbinding = (int)sqlQueryReader["smtpsvcinstance"];
                            }
                        }
                        catch (Exception) { _log.Info("Could not read smtpsvc instance value"); }
                    }
                }
            }

            // Nothing is set unless at least one instance is positive. Equal instances use that
            // value, and when one side is -1 the other side wins. For example, MES 1 with MSEC 2
            // sets DIFFERENTSMTPBINDINGS and leaves SMTPSERVER untouched. MES 0 with MSEC 3 ends
            // the same way, because 0 is neither equal to 3 nor -1.
            if (mesbinding > 0 || msecbinding > 0)
            {
                if (mesbinding == msecbinding)
                {
                    _log.Info("MES & MSEC smtp instance info discovered, both using same SMTP vserver");
                    _installer.SetStringVariable("SMTPSERVER", msecbinding.ToString());
                    return;
                }
                if (msecbinding == -1)
                {
                    _log.Info("MES-only smtp instance info discovered ...");
                    _installer.SetStringVariable("SMTPSERVER", mesbinding.ToString());
                    return;
                }
                if (mesbinding == -1)
                {
                    _log.Info("MSEC-only smtp instance info discovered ...");
                    _installer.SetStringVariable("SMTPSERVER", msecbinding.ToString());
                    return;
                }
                _log.Info("MES & MSEC smtp instance info discovered, both are different! Fallback to default smtp server discovered by install");
                _installer.SetIntegerVariable("DIFFERENTSMTPBINDINGS", 1);
            }
        }

        /// <summary>
        /// Opens the installed configuration and copies its values into installer variables for the
        /// UI and later steps to prefill from. An empty serial key throws into the outer catch,
        /// which sets CONFIG_FAILURE and returns before any later step, including the
        /// ADSettings.xml read. Each section after the domain list has its own try, so one failing
        /// section only logs a warning and the rest still run.
        /// </summary>
        private void LoadConfigurationData(string mesInstallationDir)
        {
            _log.Info("EnvDiscoWorker::LoadConfigurationdata() >>");
            try
            {
                using (IConfiguration mes = ConfigurationFactory.Open(mesInstallationDir))
                {
                    string adminEmail = mes.AdministratorEmail;
                    if (!string.IsNullOrEmpty(adminEmail))
                    {
                        // Written before the serial key check, so the admin email is kept even
                        // when the load then fails on the serial key.
                        _installer.SetStringVariable("ADMINISTRATOR_EMAIL", adminEmail);
                    }
                    string serialKey = mes.SerialKey;
                    if (!string.IsNullOrEmpty(serialKey))
                    {
                        _installer.SetStringVariable("SERIAL_NUMBER", serialKey);
                    }
                    else
                    {
                        throw new Exception("The serial key is null or empty.");
                    }

                    var localDomains = mes.LocalDomains;
                    // Capacity is only a size guess of 15 characters per domain and does not limit
                    // the length.
                    var builder = new StringBuilder(localDomains.Count * 15);
                    foreach (var localDomain in localDomains)
                    {
                        builder.Append(localDomain.Domain);
                        builder.Append(':');
                    }
                    if (builder.Length > 0)
                    {
                        // Every domain is followed by ':' and one more ':' is prefixed. For
                        // example, a.com and b.com give ":a.com:b.com:". No local domains leave
                        // LOCALDOMAINSLIST unset.
                        _installer.SetStringVariable("LOCALDOMAINSLIST", string.Concat(':', builder.ToString()));
                    }

                    // load quarantine store path
                    try
                    {
                        _log.Info("Loading quarantine store path from AS configuration db ...");
                        OleDbConnection connection = mes.GetAntispamConfDb();
                        using (OleDbCommand cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = "SELECT [DBPath] FROM [quarantine]";
                            // When the path is empty or not an existing directory, the quarantine
                            // variables keep whatever values they had before this method ran.
                            string path = (string) cmd.ExecuteScalar();

                            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                            {
                                _installer.SetStringVariable("ANTISPAM_QUARSTORE", path);
                                _installer.SetStringVariable("ANTISPAM_QUARSTOREDIR", path);
                            }
                        }
                        _log.Info("Loading quarantine store path from AS configuration db ... done");
                    }
                    catch (Exception)
                    {
                        _log.Warn("Loading quarantine store path from AS configuration db ... failed");
                    }

                    // load ews setting
                    try
                    {
                        _log.Info("Loading EWS Scanning status ...");
                        OleDbConnection connection = mes.GetMalwareConfDb();
                        using (OleDbCommand cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = "SELECT [enabled] FROM [tb_ews]";
                            // The cast expects the column to come back as a boxed bool. No row
                            // (null) or another type throws, and EWSSCAN_ENABLED is then left
                            // unset.
                            var enabled = (bool)cmd.ExecuteScalar();
                            _installer.SetIntegerVariable("EWSSCAN_ENABLED", enabled ? 1: 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Warn("Failed to get EWS settings from db, ignoring [{0}]", ex);
                    }

                    try
                    {
                        _log.Info("Reporting Configuration ...");
                        // Stores the reporting backend enum as its integer value; a null Path
                        // becomes an empty string.
                        _installer.SetIntegerVariable("REPORTING_MODE", (int)mes.Reporting.BackendType);
                        _installer.SetStringVariable("REPORTING_PATH", mes.Reporting.Path ?? string.Empty);
                    }
                    catch (Exception exception)
                    {
                        _log.Warn("Reporting Configuration Load ... Failed [{0}]", exception);
                    }

                    try
                    {
                        // The search order is Backend\Data and then Data under the install
                        // directory, then the same two under MEC.InstallRoot when that is set.
                        // Only the first existing file is staged.
                        var candidates = new List<string>();
                        candidates.Add(Path.Combine(mesInstallationDir, "Backend", "Data", "MECES_Reporting.xml"));
                        candidates.Add(Path.Combine(mesInstallationDir, "Data", "MECES_Reporting.xml"));

                        var installRoot = _installer.GetStringVariable("MEC.InstallRoot");
                        if (!string.IsNullOrEmpty(installRoot))
                        {
                            candidates.Add(Path.Combine(installRoot, "Backend", "Data", "MECES_Reporting.xml"));
                            candidates.Add(Path.Combine(installRoot, "Data", "MECES_Reporting.xml"));
                        }

                        foreach (var candidate in candidates)
                        {
                            if (File.Exists(candidate))
                            {
                                // GetTempFileName already creates an empty file, so the copy must
                                // pass overwrite = true to succeed.
                                var tmpDest = Path.GetTempFileName();
                                File.Copy(candidate, tmpDest, true);
                                try
                                {
                                    File.SetAttributes(tmpDest, File.GetAttributes(tmpDest) | FileAttributes.Hidden | FileAttributes.Temporary);
                                }
                                catch
                                {
                                    // no-op: Best-effort attribute hardening.
                                }

                                // Later steps receive the staged temp copy, not the original file,
                                // so the original may change or disappear without affecting them.
                                _installer.SetStringVariable("REPORTING_XML_FILE", tmpDest);
                                _log.Info("Staged Reporting XML (bootstrapper) from [{0}] to [{1}]", candidate, tmpDest);
                                break;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        _log.Warn("Staging Reporting XML (bootstrapper) ... failed [{0}]", exception);
                    }

                    // Writes one Domain element per local domain, with null strings as empty
                    // attributes and flags as "true"/"false", to a temp file named by
                    // DKIM_MIGRATION_FILE. With no local domains the file still contains an empty
                    // DkimMigration root.
                    try
                    {
                        _log.Info("Staging DKIM migration data (bootstrapper) ...");
                        XmlDocument doc = new XmlDocument();
                        XmlElement root = doc.CreateElement("DkimMigration");
                        doc.AppendChild(root);

                        foreach (var ld in mes.LocalDomains)
                        {
                            XmlElement dom = doc.CreateElement("Domain");
                            dom.SetAttribute("name", ld.Domain ?? string.Empty);
                            dom.SetAttribute("enabled", ld.DkimEnabled ? "true" : "false");
                            dom.SetAttribute("privateKeyStore", ld.DkimPrivateKeyStore ?? string.Empty);
                            dom.SetAttribute("privateKeyInfo", ld.DkimPrivateKeyInfo ?? string.Empty);
                            dom.SetAttribute("certificateName", ld.DkimCertificateName ?? string.Empty);
                            dom.SetAttribute("signatureTtl", ld.DkimSignatureTtl.ToString());
                            dom.SetAttribute("headersFrom", ld.DkimHeadersFrom ? "true" : "false");
                            dom.SetAttribute("headersTo", ld.DkimHeadersTo ? "true" : "false");
                            dom.SetAttribute("headersSubject", ld.DkimHeadersSubject ? "true" : "false");
                            dom.SetAttribute("headersDate", ld.DkimHeadersDate ? "true" : "false");
                            dom.SetAttribute("headersMessageId", ld.DkimHeadersMessageId ? "true" : "false");
                            dom.SetAttribute("selector", ld.DkimSelector ?? string.Empty);
                            root.AppendChild(dom);
                        }

                        var tmpFile = Path.GetTempFileName();
                        // FileMode.Create truncates the empty file made by GetTempFileName, and
                        // FileShare.None blocks other readers until the writer is closed.
                        using (var fs = new FileStream(tmpFile, FileMode.Create, FileAccess.Write, FileShare.None))
                        using (var xw = new XmlTextWriter(fs, Encoding.UTF8))
                        {
                            xw.Formatting = Formatting.Indented;
                            doc.Save(xw);
                        }

                        try
                        {
                            File.SetAttributes(tmpFile, File.GetAttributes(tmpFile) | FileAttributes.Hidden | FileAttributes.Temporary);
                        }
                        catch
                        {
                            // no-op: Best-effort attribute hardening.
                        }

                        _installer.SetStringVariable("DKIM_MIGRATION_FILE", tmpFile);
                        _log.Info("Staging DKIM migration data (bootstrapper) ... done [{0}]", tmpFile);
                    }
                    catch (Exception exception)
                    {
                        _log.Warn("Staging DKIM migration data (bootstrapper) ... failed [{0}]", exception);
                    }

                    try
                    {
                        // Staged only when it exists; a missing file is logged and leaves
                        // SPAMTAG_SETTINGS_FILE unset.
                        string legacySpamTagSettingsPath = Path.Combine(mesInstallationDir, @"Antispam\Data", "outlook_plugin_settings.xml");
                        if (File.Exists(legacySpamTagSettingsPath))
                        {
                            var tmpDest = Path.GetTempFileName();
                            File.Copy(legacySpamTagSettingsPath, tmpDest, true);
                            try
                            {
                                File.SetAttributes(tmpDest, File.GetAttributes(tmpDest) | FileAttributes.Hidden | FileAttributes.Temporary);
                            }
                            catch
                            {
                                // no-op: Best-effort attribute hardening.
                            }

                            _installer.SetStringVariable("SPAMTAG_SETTINGS_FILE", tmpDest);
                            _log.Info("Staged SpamTag settings file (bootstrapper) from [{0}] to [{1}]", legacySpamTagSettingsPath, tmpDest);
                        }
                        else
                        {
                            _log.Info("SpamTag settings file not found at [{0}]", legacySpamTagSettingsPath);
                        }
                    }
                    catch (Exception exception)
                    {
                        _log.Warn("Staging SpamTag settings file (bootstrapper) ... failed [{0}]", exception);
                    }
                }
            }
            catch (Exception exception)
            {
                _log.Warn("Configuration Load ... Failed [{0}]", exception);
                // Carries only the exception message to the UI; the full exception goes to the
                // log.
                _installer.SetStringVariable("CONFIG_FAILURE", exception.Message);
                _log.Info("EnvDiscoWorker::LoadConfigurationdata() <<");
                return;
            }

            // Reached only when the configuration above loaded without reaching the outer catch.
            string adSettingsFile = Path.Combine(mesInstallationDir, @"Data", "ADSettings.xml");
            if (File.Exists(adSettingsFile))
            {
                try
                {
                    var xDoc = new XmlDocument();
                    xDoc.Load(adSettingsFile);
                    // Each read goes through GetValueFromElement, so a missing element or
                    // unconvertible text yields false, null or 0 instead of an exception.
                    // RAD_DISABLED receives the IsLocalAD value.
                    bool adDisabled = GetValueFromElement<bool>((XmlElement) xDoc.SelectSingleNode("/ADSettings/IsLocalAD"));
                    string adServer = GetValueFromElement<string>((XmlElement) xDoc.SelectSingleNode("/ADSettings/RemoteAD/Server"));
                    string adUsername = GetValueFromElement<string>((XmlElement) xDoc.SelectSingleNode("/ADSettings/RemoteAD/Username"));
                    string adPassword = GetValueFromElement<string>((XmlElement) xDoc.SelectSingleNode("/ADSettings/RemoteAD/Password"));
                    int adPort = GetValueFromElement<int>((XmlElement) xDoc.SelectSingleNode("/ADSettings/RemoteAD/Port"));
                    bool adUseSSL = GetValueFromElement<bool>((XmlElement) xDoc.SelectSingleNode("/ADSettings/RemoteAD/IsSSL"));
                    bool adLandetroDir = GetValueFromElement<bool>((XmlElement) xDoc.SelectSingleNode("/ADSettings/RemoteAD/IsLANDETRODirectory"));

                    // bool.ToString() gives "True"/"False", so lowering yields "true"/"false" for
                    // the string variables.
                    _installer.SetStringVariable("RAD_DISABLED", adDisabled.ToString().ToLower());
                    _installer.SetStringVariable("RAD_HOST", adServer);
                    _installer.SetStringVariable("RAD_USERNAME", adUsername);
                    _installer.SetStringVariable("RAD_PASSWORD", adPassword);
                    _installer.SetIntegerVariable("RAD_PORT", adPort);
                    _installer.SetStringVariable("RAD_USESSL", adUseSSL.ToString().ToLower());
                    _installer.SetStringVariable("RAD_USEGFIDIRECTORY", adLandetroDir.ToString().ToLower());
                }
                catch (Exception ex)
                {
                    _log.Warn("RAD Settings Load ... Failed [{0}]", ex);
                }
            }

            _log.Info("EnvDiscoWorker::LoadConfigurationdata() <<");
        }

        /// <summary>
        /// Returns default(T) for a null element or text that cannot be converted. For example,
        /// "389" as int gives 389, "abc" as int gives 0, and "True" as bool gives true.
        /// Convert.ChangeType uses the current culture for the conversion.
        /// </summary>
        private static T GetValueFromElement<T>(XmlElement selectSingleNode)
        {
            try
            {
                if (selectSingleNode == null) return default(T);
                return (T) Convert.ChangeType(selectSingleNode.InnerText, typeof (T));
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Tries to open the default cluster through the cluster COM API only when VersionNt is 601
        /// or lower. VersionNt packs major and minor as major*100+minor, so 601 is 6.1. On success
        /// it sets CLUSTER = 1 and CLUSTERNAME; on any failure it only logs, and no cluster
        /// variables are set.
        /// </summary>
        private void DetectCluster()
        {
            ITargetEnvironment targetEnvironment = _container.Resolve<ITargetEnvironment>();
            if (targetEnvironment.VersionNt <= 601) // Win xp/2003/useless 2008 check
            {
                try
                {
                    var cluster = new ClusterClass();
                    _log.Info("Attempting to open default cluster");
                    cluster.Open("");

                    _log.Info("Cluster Name: {0}", cluster.Name);
                    _installer.SetIntegerVariable("CLUSTER", 1);
                    _installer.SetStringVariable("CLUSTERNAME", cluster.Name);
                }
                catch (COMException ex)
                {
                    // A COMException here is the expected outcome on a machine with no cluster, so
                    // it is logged rather than rethrown.
                    _log.Error("Possibly no clusters: {0}", ex);
                }
                catch (Exception ex)
                {
                    _log.Error("Exception thrown: {0}", ex);
                }
            }
        }
        #endregion
    }
}
