/*
 * Runs environment discovery once per install session, then sends the wizard to the next pane
 * based on what discovery and the installer variables report. Setup starts an
 * EnvironmentDiscoveryWorker unless ENVIRONMENT_DISCOVERY already equals 1. In silent mode it
 * blocks until the worker signals completion; otherwise the completion handler calls Next itself.
 * Next walks an ordered chain of checks (unsupported products, Exchange roles and services,
 * missing dependencies, config failure, sync agent warning, newer build, upgrade kind) and
 * navigates to the first pane whose condition holds. Along the way it writes the installable
 * missing dependency IDs to INST_REQUIRED_COMPONENTS and strips the SMTP entries on new enough
 * Windows Server builds.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils;
using MailEssentials.Installer.Bootstrapper.Wizard;
using NLog.Internal;
using System.ComponentModel;
using System.Threading;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    [DoNotCache]
    public class EnvironmentDiscoveryViewModel :
        WizardPaneModel<EnvironmentDiscoveryViewModel>
    {
        #region private members

        /// <summary>
        /// Created in Setup only when discovery has not yet completed, and stays null otherwise.
        /// </summary>
        private EnvironmentDiscoveryWorker _discoveryWorker;
        /// <summary>
        /// Builds at or above this value drop the SMTP prerequisites, and only on Windows Server.
        /// For example, build 26100 drops them and build 20348 keeps them.
        /// </summary>
        private const Int32 WindowsServer2025Build = 26100;
        /// <summary>
        /// Each of these must be running, or be absent from the service list entirely, for Next to
        /// get past the Exchange checks; isServiceRunning decides which.
        /// </summary>
        private readonly string[] EXHANGE_SERVICES_REQUIRED = new string[]
        {
            "MSExchangeTransport",
            "MSExchangeRPC",
            "MSExchangeIS"
        };

        /// <summary>
        /// Compared case-insensitively against the trimmed entries of INST_REQUIRED_COMPONENTS, so
        /// "smtp_service_2012" is removed as well.
        /// </summary>
        private static readonly string[] SmtpDependencyIds = new[] { "SMTP_SERVICE_2012", "SMTP_SERVICE_2008_R2" };

        #endregion

        #region public properties

        public Dependencies.Contracts.IProductDependencies Dependencies { get; set; }

        public IInstallerCore Installer { get; set; }

        public Common.ITargetEnvironment Target { get; set; }

        #endregion

        /// <summary>
        /// Rewrites INST_REQUIRED_COMPONENTS without the SMTP IDs, but only on a qualifying server
        /// build and only when the variable exists and is not blank. Entries are split on ';',
        /// trimmed, and empty ones dropped, so "SMTP_SERVICE_2012; NETFX;" becomes "NETFX". When
        /// nothing matched, the variable is left exactly as it was, including any trailing
        /// separator.
        /// </summary>
        private void RemoveSmtpDependenciesFromRequiredComponentsIfUnsupported()
        {
            // Without a target or an OS version the build cannot be compared, so the list is left
            // as is.
            if (Target == null || Target.OsVersion == null) return;
            if (!Target.IsWindowsServer) return;
            if (Target.OsVersion.Build < WindowsServer2025Build) return;

            string current;
            if (!Installer.TryGetStringVariable("INST_REQUIRED_COMPONENTS", out current)) return;
            if (string.IsNullOrWhiteSpace(current)) return;

            var entries = current.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => !string.IsNullOrEmpty(s))
                .ToList();

            var before = entries.Count;
            entries.RemoveAll(component => SmtpDependencyIds.Any(id => string.Equals(id, component, StringComparison.OrdinalIgnoreCase)));
            if (entries.Count == before) return;

            var joined = string.Join(";", entries);
            Installer.SetStringVariable("INST_REQUIRED_COMPONENTS", joined);
            Log.Info("Removed SMTP prerequisites from INST_REQUIRED_COMPONENTS for Server 2025+ (build {0}). New list: [{1}]",
                Target.OsVersion.Build, joined);
        }

        #region methods

        /// <summary>
        /// Navigation stays locked while discovery runs. The flag check keeps a return to this pane
        /// from starting a second discovery once ENVIRONMENT_DISCOVERY is 1.
        /// </summary>
        public override void Setup()
        {
            NavigationButtonsEnabled = false;
            //allow but not required on the setups
            NextButtonHidden = BackButtonHidden = true;

            long environmentDiscoveryComplete;
            if (!Installer.TryGetIntegerVariable("ENVIRONMENT_DISCOVERY", out environmentDiscoveryComplete)
                ||
                environmentDiscoveryComplete != 1L)
            {
                _discoveryWorker = new EnvironmentDiscoveryWorker(this, Container, Log);
                if (IsSilent)
                {
                    // A silent run has no user to advance the pane, so the calling thread waits on
                    // this event until the completion handler sets it. WaitOne has no timeout, and
                    // the event is disposed only after it returns.
                    using (var autoEvent = new AutoResetEvent(false))
                    {
                        _discoveryWorker.EnvironmentDiscoveryComplete += (sender, args) =>
                        {
                            Installer.SetIntegerVariable("ENVIRONMENT_DISCOVERY", 1L);
                            var navigator = Container.Resolve<IWizardNavigator>();
                            autoEvent.Set();
                        };
                        _discoveryWorker.Start();
                        autoEvent.WaitOne();
                    }

                    NavigationButtonsEnabled = true;
                }
                else
                {
                    // In interactive mode Setup returns at once. When the worker completes, the
                    // handler records the flag and advances the wizard itself by calling Next.
                    _discoveryWorker.Start();
                    _discoveryWorker.EnvironmentDiscoveryComplete += (sender, args) =>
                    {
                        Installer.SetIntegerVariable("ENVIRONMENT_DISCOVERY", 1L);
                        var navigator = Container.Resolve<IWizardNavigator>();
                        Next(navigator);
                    };
                }
            }
        }

        /// <summary>
        /// A name not found in the service list (exact, case-sensitive match) counts as running, so
        /// it does not block. A service that is found counts only when its status is Running.
        /// Errors while opening it or reading its status return false, which sends Next to the
        /// stopped-service pane.
        /// </summary>
        bool isServiceRunning(string exchangeServiceName)
        {
            if (ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == exchangeServiceName) == null)
            {
                // service does not exist
                return true;
            }

            try
            {
                using (var sc = new ServiceController(exchangeServiceName))
                {
                    var serviceStatus = sc.Status;
                    return serviceStatus == ServiceControllerStatus.Running;

                }
            }
            catch (ArgumentException)
            {
                // service is not installed
                return false;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                //service could not be started
                return false;
            }

        }

        /// <summary>
        /// The checks run in a fixed priority order; the first one that matches navigates and
        /// returns. Reordering them changes which pane wins when several conditions hold, e.g. an
        /// upgrade that also has non-installable missing requirements shows the requirements pane,
        /// not the upgrade pane.
        /// </summary>
        public override void Next(IWizardNavigator navigator)
        {

            // Installation cannot proceed if there are landetro products that are not supported
            long landetroProductsDetected = 0;
            if (Installer.TryGetIntegerVariable("UNSUPPORTED_GFIPRODUCTSDETECTED", out landetroProductsDetected) &&
                landetroProductsDetected == 1L)
            {
                navigator.NavigateTo<UnsupportedVersionsViewModel>();
                return;
            }

            // The role rules depend on the version. From Exchange2013 on, either MailboxRole or
            // FrontEndRole is enough; before it, either HubTransportRole or MailboxRole is enough.
            // A 2013-or-later install with only HubTransportRole therefore ends at
            // MissingBackendRole.
            if (Target.ExchangeInformation.IsPresent)
            {
                var features = Target.ExchangeInformation.InstalledFeatures;
                var exchangeVersion = Target.ExchangeInformation.Version;

                //ME requires either the FE or the MB role installed
                if ((int)exchangeVersion >= (int)Common.ExchangeVersion.Exchange2013 &&
                (!features.HasFlag(Common.ExchangeFeatures.MailboxRole) && !features.HasFlag(Common.ExchangeFeatures.FrontEndRole)))
                {
                    var viewModel = navigator.NavigateTo<InvalidExchangeSetupViewModel>();
                    viewModel.Mode = InvalidExchangeSetup.MissingBackendRole;
                    return;
                }

                //ME for Exchange 2010 also requires the HT role
                if ((int)exchangeVersion < (int)Common.ExchangeVersion.Exchange2013 &&
                !features.HasFlag(Common.ExchangeFeatures.HubTransportRole) &&
                !features.HasFlag(Common.ExchangeFeatures.MailboxRole))
                {
                    var viewModel = navigator.NavigateTo<InvalidExchangeSetupViewModel>();
                    viewModel.Mode = InvalidExchangeSetup.MissingHubAndMailboxRoles;
                    return;
                }

                //need to check whether these services are running
                foreach (var service in EXHANGE_SERVICES_REQUIRED)
                {
                    if (!isServiceRunning(service))
                    {
                        navigator.NavigateTo<ExchangeServiceStoppedViewModel>();
                        return;
                    }
                }
            }

            // Becomes true only when at least one missing dependency cannot be installed
            // automatically; it later routes the wizard to InstallRequirementsMissingViewModel.
            bool missingRequirementsAvailable = false;

            if (Dependencies.MissingDependencies.Any())
            {
                missingRequirementsAvailable = Dependencies.MissingDependencies.Any(req => !req.IsInstallable);

                if (missingRequirementsAvailable)
                {
                    Log.Info("Some requirements are missing and they cannot be installed automatically");
                }

                // Only installable IDs are listed, each followed by ';', so IDs A and B give
                // "A;B;". If none are installable, an empty string is written. The variable is
                // written only when something is missing.
                StringBuilder buffer = new StringBuilder();
                foreach (var item in Dependencies.MissingDependencies.Where(item => item.IsInstallable))
                {
                    buffer.Append(item.Id);
                    buffer.Append(";");
                }

                Installer.SetStringVariable("INST_REQUIRED_COMPONENTS", buffer.ToString());
                // Runs after the write above, so the SMTP filter works on the list just built.
                RemoveSmtpDependenciesFromRequiredComponentsIfUnsupported();
            }

            string configFailure;
            // Only the variable's presence matters here; its value is not inspected.
            if (Installer.TryGetStringVariable("CONFIG_FAILURE", out configFailure))
            {
                navigator.NavigateTo<SetupFailedViewModel>();
                return;
            }

            if (Dependencies.MissingDependencies.Any() && missingRequirementsAvailable)
            {
                navigator.NavigateTo<InstallRequirementsMissingViewModel>();
                return;
            }

            long syncAgentWarning = 0;
            // Presence alone triggers the warning pane; the value read is ignored.
            if (Installer.TryGetIntegerVariable("UI.SHOWSYNCAGENTWARNING", out syncAgentWarning))
            {
                navigator.NavigateTo<SyncAgentWarningViewModel>();
                return;
            }

            long newerBuildID;
            // As with the sync warning, any stored value, including 0, leads to the newer-build
            // pane.
            if (Installer.TryGetIntegerVariable("NEWER_BUILD_ID", out newerBuildID))
            {
                navigator.NavigateTo<NewBuildDetectedViewModel>();
                return;
            }

            long majorUpgrade = 0;
            // Checked before ISUPGRADE, so a run with both flags at 1 goes to the license key pane
            // rather than to email configuration.
            if (Installer.TryGetIntegerVariable("ISMAJORUPGRADE", out majorUpgrade) &&
                majorUpgrade == 1L)
            {
                navigator.NavigateTo<LicenseKeyViewModel>();
                return;
            }

            long upgrade = 0;
            if (Installer.TryGetIntegerVariable("ISUPGRADE", out upgrade) &&
                upgrade == 1L)
            {
                navigator.NavigateTo<EmailConfigurationViewModel>();
                return;
            }

            // A fresh install, with no flags set, ends up here.
            navigator.NavigateTo<LicenseKeyViewModel>();
        }

        #endregion
    }
}
