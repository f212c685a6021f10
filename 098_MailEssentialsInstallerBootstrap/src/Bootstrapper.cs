/*
 * Connects the installer's bootstrapper engine to either a WPF wizard or a silent wizard driver.
 * AbstractMainBootstrapper registers shared services in the container during Setup, choosing an OS
 * component finder by OS version. It also runs environment discovery synchronously for certain
 * combinations of display level and action. BootstrapperBridge swaps in the silent core when the
 * display level is not Full; that core only logs progress and ignores per-file and MSI
 * notifications. Both UI classes register English and satellite localization dictionaries, load
 * wizard panes from the executing assembly and pick a starting pane from the launch action. The
 * silent UI then calls ExecuteAllNext, while the WPF UI caches the progress view model that
 * UpdateProgress writes into.
 */
using System;
using System.Threading;
using System.Windows;
using MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MailEssentials.Installer.Bootstrapper;
using MailEssentials.Installer.Bootstrapper.MainInstall;
using MailEssentials.Installer.Bootstrapper.Ux.ViewModelling;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Common;
using MailEssentials.Utilities;
using MailEssentials.Utilities.Composition;
using MailEssentials.Utilities.Web;

using BA = Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MailEssentials.Installer.Bootstrapper.MainInstall
{
    /// <summary>
    /// Abstract bootstrapper for all main installer versions
    /// </summary>
    public abstract class AbstractMainBootstrapper<T> : InstallerCoreBase<T> where T : IBootstrapperUserInterface, new()
    {
        public override void NotifyPayloadResolutionUpdate(string payloadId, string packageOrContainerId, string downloadSource, string localSource)
        {
            // do not implement
        }

        /// <summary>
        /// Notifies the environment discovery complete.
        /// </summary>
        /// <param name="launchConfiguration">The launch configuration.</param>
        public override void NotifyEnvDetectionComplete(IBootstrapperLaunchConfiguration launchConfiguration)
        {
            Log.Info("NotifyEnvDetectionComplete() >> ");

            // Discovery runs here for just two combinations: a non-full display level with the
            // Modify action, or a Full display with the Uninstall action. For example, a silent
            // Modify or an interactive Uninstall triggers it, while a silent Uninstall or an
            // interactive Install goes straight to the closing log line.
            if ((launchConfiguration.DisplayLevel != BA.Display.Full && launchConfiguration.Action == BA.LaunchAction.Modify) ||
                (launchConfiguration.DisplayLevel == BA.Display.Full && launchConfiguration.Action == BA.LaunchAction.Uninstall))
            {
                // The reset event turns the worker's asynchronous completion into a blocking wait.
                // The calling thread stops at WaitOne until the EnvironmentDiscoveryComplete
                // handler sets it, and the using block disposes the event once the wait returns.
                using (var autoResetEvent = new AutoResetEvent(false))
                {
                    var envDiscovery = new MainInstall.Utils.EnvironmentDiscoveryWorker(null, Container, Log);
                    // The handler is attached before Start. If completion were raised before
                    // subscribing, Set would never be called and WaitOne would not return.
                    envDiscovery.EnvironmentDiscoveryComplete += (sender, args) => autoResetEvent.Set();
                    envDiscovery.Start();
                    autoResetEvent.WaitOne();
                }
            }

            Log.Info("NotifyEnvDetectionComplete() << ");
        }

        public override void NotifyEnvDetectionBegin()
        {
            
        }

        public override void Setup(IBootstrapperLaunchConfiguration launchConfiguration)
        {
            // The OS version is read once here and captured by the registration lambda below,
            // where it selects the component finder.
            var osVersion = System.Environment.OSVersion.Version;
            Log.Info("Setup >> OS Version [{0}]", osVersion);

            // Services marked with ReuseScope.ApplicationInstance get application-instance reuse,
            // while the rest carry no scope setting here. Both logger interfaces are bound to the
            // existing Log instance rather than to a concrete type.
            Container.Setup(c =>
            {
                c.Register<IExchangeInformation>().FromConcreteType<ExchangeInformation>().Scoped(ReuseScope.ApplicationInstance);
                c.Register<IWebServerManagerFactory>().FromConcreteType<WebServerManagerFactory>();
                c.Register<ITargetEnvironment>().FromConcreteType<TargetEnvironment>().Scoped(ReuseScope.ApplicationInstance);
                c.Register<IRegistryServices>().FromConcreteType<RegistryServices>();
                c.Register<IOperatingSystemServices>().FromConcreteType<OperatingSystemServices>();
                c.Register<Dependencies.Contracts.IProductDependencies>().FromConcreteType<Dependencies.ProductDependencies>().Scoped(ReuseScope.ApplicationInstance);
                c.Register<ILicensingService>().FromConcreteType<LicensingService>();
                c.Register<Logger.ILogger>().FromInstance(Log);
                c.Register<Logger.ILoggerEx>().FromInstance(Log);
                c.Register<Utils.IProcessActivator>().FromConcreteType<Utils.ProcessActivator>();
                c.Register<MEC.Configuration.Base.IVersionChecker>().FromConcreteType<MEC.Configuration.VersionChecker>();
                #region DismComponentFinder Setup
                // Major 6 with minor 1 or higher, or any major above 6, gets DismComponentFinder;
                // major 6 with minor 0 gets ServerManagerComponentFinder; anything below major 6
                // gets NullComponentFinder. For example, 6.0 maps to ServerManagerComponentFinder,
                // 6.2 and 10.0 to DismComponentFinder, and 5.2 to NullComponentFinder.
                if (osVersion.Major == 6)
                {
                    if (osVersion.Minor >= 1)
                        c.Register<IOsComponentFinder>().FromConcreteType<DismComponentFinder>().Scoped(ReuseScope.ApplicationInstance);
                    else
                        c.Register<IOsComponentFinder>().FromConcreteType<ServerManagerComponentFinder>().Scoped(ReuseScope.ApplicationInstance);
                }
                else if (osVersion.Major > 6)
                {
                    c.Register<IOsComponentFinder>().FromConcreteType<DismComponentFinder>().Scoped(ReuseScope.ApplicationInstance);
                }
                else
                {
                    c.Register<IOsComponentFinder>().FromConcreteType<NullComponentFinder>().Scoped(ReuseScope.ApplicationInstance);
                }
                #endregion
            });

            // Each command-line argument is logged as a separate entry, in the order
            // GetCommandLine yields them.
            foreach (var arg in launchConfiguration.GetCommandLine())
            {
                Log.Info("Cli Argument: {0}", arg);
            }
        }
    }

    public class BootstrapperBridge : BootstrapperApplicationBridge<MainBootstrapper>
    {
        protected override void OnStartup(BA.StartupEventArgs args)
        {
            // For any display level other than Full, the silent core replaces the _installerCore
            // field before base.OnStartup runs, so any use of the field during base startup
            // already sees the silent core. With Full display the field is left as the base class
            // has it.
            if (Command.Display != BA.Display.Full)
            {
                _installerCore = new MainBootstrapperSilent();
            }

            base.OnStartup(args);
        }
    }

    /// <summary>
    /// Main Bootstrapper WPF implementation
    /// </summary>
    public class MainBootstrapper : AbstractMainBootstrapper<MainBootstrapperUi>
    {
        /// <summary>
        /// Notifies the progress.
        /// </summary>
        /// <param name="overallPercentage">The overall percentage.</param>
        /// <param name="packageId">The package id.</param>
        /// <param name="progressPercentage">The progress percentage.</param>
        public override void NotifyProgressUpdate(int overallPercentage, string packageId, int progressPercentage)
        {
            // We need to invoke these changes on the Dispatcher thread
            // since the property changed events WILL be consumed by any UI element, but from the MsiEngine thread.
            var vm = Container.Resolve<IViewHandler>();

            // UpdateProgress writes into the progress view model cached by NavigateToProgressView,
            // so that navigation has to have happened before the first progress notification
            // arrives.
            vm.InvokeOnUiThread(() => UserInterface.UpdateProgress(Container, packageId, overallPercentage, progressPercentage));

            // The placeholders are out of argument order. For overall 40, package "Core" and
            // package progress 75, the message reads "Progress >> [Core]: Overall: 40, 75".
            Log.Info("Progress >> [{1}]: Overall: {0}, {2}", overallPercentage, packageId, progressPercentage);
        }
    }

    /// <summary>
    /// Silent counterpart of MainBootstrapper: progress is only logged, package, file and MSI
    /// action notifications are ignored, and completion is routed to the silent UI.
    /// </summary>
    public class MainBootstrapperSilent : AbstractMainBootstrapper<MainBootstrapperSilentUi>
    {
        public override void NotifyProgressUpdate(int overallPercentage, string packageId, int progressPercentage)
        {
            // Progress is not forwarded to the UI here, which keeps
            // MainBootstrapperSilentUi.UpdateProgress, which throws, off this path.
            Log.Info("Progress >> [{1}]: Overall: {0}, {2}", overallPercentage, packageId, progressPercentage);
        }

        public override void NotifyPackageExecution(string packageId)
        {
            // do nothing
        }

        public override void NotifyFileInstallation(string name, int size, string destinationPath)
        {
            // do nothing
        }

        public override void NotifyMsiActionData(string data0)
        {
            // do nothing
        }

        public override void NotifyMsiActionStart(string actionName, string description)
        {
            // do nothing
        }

        public override void NavigateToSetupCompleteView(BA.LaunchAction plannedAction, int status, BA.ApplyRestart restart)
        {
            Log.Info("Completing installation");

            // The silent UI's completion handler both picks the result pane and then calls
            // ExecuteAllNext on the wizard controller.
            _userInterface.NavigateToSetupCompleteView(Container, plannedAction, status, restart);
        }
    }


/// <summary>
/// Wizard driver paired with MainBootstrapperSilent, which the bridge chooses for non-full display.
/// It has no window or progress pane, registers the same localization dictionaries and panes as the
/// WPF UI, and calls ExecuteAllNext after the navigations it performs in Launch and on completion.
/// </summary>
public class MainBootstrapperSilentUi : IBootstrapperUserInterface
{
    private static readonly Logger.ILoggerEx Log = Logger.LogManager.GetLogger("InstallerCore");

    public void Prepare(IContainer container, IBootstrapperLaunchConfiguration launchConfiguration)
    {
        // Register default english localization
        Log.Info("Registering english localization dictionary");
        {
            // English is registered first from the executing assembly's own resources; each
            // discovered satellite is then registered under its own culture.
            var dictionary = Utilities.WPF.Localization.ResourcesSatelliteLocalizationDictionary.Create(
                System.Reflection.Assembly.GetExecutingAssembly(),
                new System.Globalization.CultureInfo("en"));
            Utilities.WPF.Localization.LocalizationCore.RegisterDictionary(new System.Globalization.CultureInfo("en"), dictionary);
        }

        // register satellite localization dictionary
        var satellites = Utilities.WPF.Localization.ResourcesSatelliteLocalizationDictionary.DiscoverSatellites();
        foreach (var satellite in satellites)
        {
            Log.Info("Registering '{0}' localization dictionary", satellite.Culture);
            Utilities.WPF.Localization.LocalizationCore.RegisterDictionary(satellite.Culture, satellite);
        }

        //
        // Bootstrap the wizard controller
        //

        var controller = container.Resolve<IWizardController>();

        Log.Info("Setting up Silent Wizard Controller ...");
        controller.Configure(c =>
        {
            c.DiscoverPanesInAssembly(System.Reflection.Assembly.GetExecutingAssembly());
        });
        // The controller's mode comes from the launch configuration; NavigateToSetupCompleteView
        // reads it back to tell an uninstall from an install.
        controller.Mode = launchConfiguration.Mode;
    }

    /// <summary>
    /// Not implemented in silent version
    /// </summary>
    /// <param name="container"></param>
    /// <returns></returns>
    public IApplyProgress NavigateToProgressView(IContainer container)
    {
        // There is no progress pane in silent mode, so callers get null instead of an
        // IApplyProgress.
        return null;
    }

    public IApplyComplete NavigateToSetupCompleteView(IContainer container, BA.LaunchAction plannedAction, int status, BA.ApplyRestart restart)
    {
        Log.Info("Switching to setup complete pane");
        var navigator = container.Resolve<IWizardNavigator>();
        var controller = container.Resolve<IWizardController>();

        IApplyComplete result;
        // Status is checked before mode, so any nonzero status shows the failure pane even when
        // uninstalling. With status 0, Uninstalling mode shows the uninstall complete pane and any
        // other mode shows the setup complete pane.
        if (status != 0)
        {
            Log.Info("Something failed during installation, show failure view");
            result = navigator.NavigateTo<SetupFailedViewModel>();
        }
        else if (controller.Mode == InstallerMode.Uninstalling)
        {
            Log.Info("Switching to uninstall complete pane");
            result = navigator.NavigateTo<UninstallCompleteViewModel>();
        }
        else
        {
            Log.Info("Switching to setup complete pane");
            result = navigator.NavigateTo<SetupCompleteViewModel>();
        }

        // Unlike the WPF UI, completion here calls ExecuteAllNext on the controller after
        // navigating to the chosen pane, and that pane is returned afterwards.
        controller.ExecuteAllNext();

        return result;
    }

    public IApplyComplete NavigateToSetupCancelledView(IContainer container)
    {
        Log.Info("Switching to setup cancelled pane");
        var navigator = container.Resolve<IWizardNavigator>();

        Log.Info("Installation was cancelled by user, show setup cancelled pane");
        return navigator.NavigateTo<SetupCancelledViewModel>();
    }

    public void NavigateToFirstPane(IContainer container, IBootstrapperLaunchConfiguration launchConfiguration)
    {
        // won't implement
    }

    public void UpdateProgress(IContainer container, string packageId, int overallPercentage, int progressPercentage)
    {
        // Only the WPF bootstrapper forwards progress to its UI; the silent bootstrapper logs
        // progress instead, so this throw is not reached through it.
        throw new InvalidOperationException("UpdateProgress is not supported by SilentUI");
    }

    public void Launch(IContainer container, IBootstrapperLaunchConfiguration launchConfiguration)
    {
        var navigator = container.Resolve<IWizardNavigator>();
        var controller = container.Resolve<IWizardController>();

        // Only Uninstall and Modify choose a starting pane (uninstall confirmation or language
        // selection). Any other action, such as Install, logs at debug level and returns without
        // calling ExecuteAllNext.
        switch (launchConfiguration.Action)
        {
            case BA.LaunchAction.Uninstall:
                navigator.NavigateTo<UninstallConfirmationViewModel>();
                break;

            case BA.LaunchAction.Modify:
                navigator.NavigateTo<LanguageSelectionViewModel>();
                break;

            default:
                Log.Debug("Launch action is " + launchConfiguration.Action + " which is not supported. Nothing to do.");
                return;
        }

        controller.ExecuteAllNext();
    }
}

    /// <summary>
    /// Wpf based bootstrapper ui/
    /// </summary>
    public class MainBootstrapperUi : Application, IBootstrapperUserInterface {
        private static readonly Logger.ILoggerEx Log = Logger.LogManager.GetLogger("InstallerCore");

        private const uint InstallUserExit = 0x80070642u;

        /// <summary>
        /// Set on the first NavigateToProgressView call and reused after that. UpdateProgress
        /// dereferences it without a null check, so progress must not be reported before that
        /// navigation.
        /// </summary>
        private SetupProgressViewModel _applyProgressViewModel;


        /// <summary>
        /// Called when the bootstrapper prepares the wizard and panes.
        /// </summary>
        /// <param name="container">IoC Container</param>
        public void Prepare(IContainer container, IBootstrapperLaunchConfiguration launchConfiguration)
        {
            // These two command types are registered only by the WPF UI; the silent UI does not
            // add them.
            container.Setup(c =>
            {
                c.RegisterConcreteService<MainInstall.Utils.Commands.LaunchFailureLogsCommand>();
                c.RegisterConcreteService<MainInstall.Utils.Commands.LaunchUrlStringCommand>();
            });

            // Register default english localization
            Log.Info("Registering english localization dictionary");
            {
                var dictionary = Utilities.WPF.Localization.ResourcesSatelliteLocalizationDictionary.Create(
                    System.Reflection.Assembly.GetExecutingAssembly(),
                    new System.Globalization.CultureInfo("en"));
                Utilities.WPF.Localization.LocalizationCore.RegisterDictionary(new System.Globalization.CultureInfo("en"), dictionary);
            }

            // register satellite localization dictionary
            var satellites = Utilities.WPF.Localization.ResourcesSatelliteLocalizationDictionary.DiscoverSatellites();
            foreach (var satellite in satellites)
            {
                Log.Info("Registering '{0}' localization dictionary", satellite.Culture);
                Utilities.WPF.Localization.LocalizationCore.RegisterDictionary(satellite.Culture, satellite);
            }

            //
            // Bootstrap the wizard controller
            //

            var controller = container.Resolve<IWizardController>();

            Log.Info("Setting up Wizard Controller ...");
            controller.Configure(c =>
            {
                c.DiscoverPanesInAssembly(System.Reflection.Assembly.GetExecutingAssembly());
            });
            controller.Mode = launchConfiguration.Mode;
        }

        /// <summary>
        /// Called when the bootstrapper wants to navigate to the progress pane.
        /// </summary>
        /// <param name="container">IoC Container</param>
        /// <returns>The apply progress view</returns>
        public IApplyProgress NavigateToProgressView(IContainer container)
        {
            // Repeated calls return the cached view model without navigating again, so later
            // progress updates all reach the same instance.
            if (_applyProgressViewModel != null)
            {
                Log.Info("Using cached apply progress view model...");
                return _applyProgressViewModel;
            }

            Log.Info("Switching to progress pane");
            var navigator = container.Resolve<IWizardNavigator>();

            _applyProgressViewModel =
                navigator.NavigateTo<SetupProgressViewModel>();

            return _applyProgressViewModel;
        }

        public IApplyComplete NavigateToSetupCompleteView(IContainer container, BA.LaunchAction plannedAction, int status, BA.ApplyRestart restart)
        {
            Log.Info("Switching to setup complete pane");

            var navigator = container.Resolve<IWizardNavigator>();
            var controller = container.Resolve<IWizardController>();

            // The pane is chosen the same way as in the silent UI, status first and then mode.
            // Here each branch returns directly, and the controller is not advanced with
            // ExecuteAllNext.
            if (status != 0)
            {
                Log.Info("Something failed during installation, show failure view");
                return navigator.NavigateTo<SetupFailedViewModel>();
            }

            if (controller.Mode == InstallerMode.Uninstalling)
            {
                Log.Info("Switching to uninstall complete pane");
                return navigator.NavigateTo<UninstallCompleteViewModel>();
            }

            Log.Info("Switching to setup complete pane");
            return navigator.NavigateTo<SetupCompleteViewModel>();
        }

        public IApplyComplete NavigateToSetupCancelledView(IContainer container)
        {
            Log.Info("Switching to setup cancelled pane");
            var navigator = container.Resolve<IWizardNavigator>();

            Log.Info("Installation was cancelled by user, show setup cancelled pane");
            return navigator.NavigateTo<SetupCancelledViewModel>();
        }

        /// <summary>
        /// Called when the bootstrapper wants to navigate to the first pane (i.e. the welcome pane)
        /// regardless of action.
        /// </summary>
        /// <param name="container">IoC Container</param>        
        /// <param name="launchConfiguration">The launch configuration.</param>
        public void NavigateToFirstPane(IContainer container, IBootstrapperLaunchConfiguration launchConfiguration)
        {
        }

        public void UpdateProgress(IContainer container, string packageId, int overallPercentage, int progressPercentage)
        {
            IInstallerCore core = container.Resolve<IInstallerCore>();

            // When the package lookup yields null, the displayed package name keeps its previous
            // value, while both percentages are still updated.
            PackageInformation package = core.Packages[packageId];
            if (package != null)
                _applyProgressViewModel.Package = package.DisplayName;
            _applyProgressViewModel.Progress = overallPercentage;
            _applyProgressViewModel.PackageProgress = progressPercentage;
        }

        public void Launch(IContainer container, IBootstrapperLaunchConfiguration launchConfiguration)
        {
            var controller = container.Resolve<IWizardController>();
            var vmManager = container.Resolve<IViewModelManager>();
            var navigator = container.Resolve<IWizardNavigator>();

            // The main window view model becomes the controller's pane host, with the controller
            // set as its Wizard, before the navigation below takes place.
            controller.PaneHost = vmManager.CreateViewModelEx<ViewModels.MainWindowViewModel>(
                model =>
                {
                    model.Wizard = controller;
                });


            // Only Uninstall and Modify pick a starting pane here; other actions navigate nowhere,
            // and unlike the silent UI nothing calls ExecuteAllNext.
            switch (launchConfiguration.Action)
            {
                case BA.LaunchAction.Uninstall:
                    navigator.NavigateTo<UninstallConfirmationViewModel>();
                    break;

                case BA.LaunchAction.Modify:
                    navigator.NavigateTo<LanguageSelectionViewModel>();
                    break;
            }
        }
    }
}
