/*
 * Plugs a WiX Burn bootstrapper user interface into the shared wizard framework. Prepare loads the
 * translation dictionaries, registers one pane sequence for install and one for uninstall, and
 * then picks a sequence through the launch mode. Launch creates the main window view model and
 * hands it to the wizard controller as the host that shows the panes. The Navigate methods resolve
 * the wizard navigator from the container, jump straight to the progress, complete or cancelled
 * pane, and return that pane's model. Everything is reached through the container passed into each
 * call, and the class keeps no instance state of its own.
 */
using MailEssentials.Installer.Bootstrapper.Bayesian.Dictionaries;
using MailEssentials.Installer.Bootstrapper.Bayesian.ViewModels;
using MailEssentials.Installer.Bootstrapper.Bayesian.ViewModels.PaneModels;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;
using MailEssentials.Installer.Bootstrapper.Ux.ViewModelling;
using MailEssentials.Logger;
using MailEssentials.Utilities.Composition;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MailEssentials.Installer.Bootstrapper.Bayesian
{
    /// <summary>
    /// BayesianBootstrapper names this type as its generic argument to InstallerCoreBase.
    /// </summary>
    public class BayesianBootstrapperUi : IBootstrapperUserInterface
    {
        /// <summary>
        /// Logs under the "InstallerCore" name, not under this class's own name.
        /// </summary>
        private static readonly ILoggerEx Log = LogManager.GetLogger("InstallerCore");

        /// <summary>
        /// The order of steps matters: dictionaries are loaded first, then both pane sequences are
        /// registered, and only then is the wizard's mode set, so the mode refers to a sequence
        /// that already exists.
        /// </summary>
        public void Prepare(IContainer container, IBootstrapperLaunchConfiguration launchConfiguration)
        {
            // Registers the six language dictionaries and switches to English. A dictionary that
            // fails to load is logged and skipped, so Prepare carries on without it.
            DictionaryLoader.Init();

            IWizardController wizard = container.Resolve<IWizardController>();

            // Initialize View model manager
            IViewModelManager viewModelManager = container.Resolve<IViewModelManager>();

            // All wizard setup happens in this one Configure call: custom progress and complete
            // views, then pane discovery, then one sequence per installer mode.
            wizard.Configure(config =>
                                 {
                                     // Uses this assembly's InstallProgressPane and
                                     // InstallCompletePane as the views for the progress and
                                     // complete stages.
                                     config.UseDefaultProgressAndCompleteWithCustomViews
                                         <Views.WizardPanes.InstallProgressPane, Views.WizardPanes.InstallCompletePane>();

                                     // Scans this assembly, where the pane models carry
                                     // PaneOptions attributes that name their section ids and pane
                                     // types.
                                     config.DiscoverPanesInAssembly(Assembly.GetExecutingAssembly());

                                     // The install flow has five sections of one pane each:
                                     // language, destination folder, confirmation, progress and
                                     // complete. The panes' own Next methods follow the same
                                     // chain, from LanguageSelectionViewModel to
                                     // DestinationFolderViewModel, then
                                     // InstallConfirmationViewModel, then ApplyProgressViewModel.
                                     config.AddSequence(InstallerMode.Install)
                                         .FirstPane<LanguageSelectionViewModel>()
                                         .Sections(new[]
                                             {
                                                 new WizardSection
                                                     {
                                                         // Each install section Id matches the first argument
                                                         // of the PaneOptions attribute on its pane model,
                                                         // for example "PID_Language" on
                                                         // LanguageSelectionViewModel and "PID_Options" on
                                                         // DestinationFolderViewModel.
                                                         Id = "PID_Language",
                                                         Panes = new List<Type>
                                                                     {
                                                                         typeof (LanguageSelectionViewModel),
                                                                     }
                                                     },
                                                 new WizardSection
                                                     {
                                                         Id = "PID_Options",
                                                         Panes = new List<Type>
                                                                     {
                                                                         typeof (DestinationFolderViewModel),
                                                                     }
                                                     },
                                                 new WizardSection
                                                     {
                                                         Id = "PID_ReadyToInstall",
                                                         Panes = new List<Type>
                                                                     {
                                                                         typeof (InstallConfirmationViewModel),
                                                                     }
                                                     },
                                                 new WizardSection
                                                     {
                                                         Id = "PID_InstallProgress",
                                                         Panes = new List<Type>
                                                                     {
                                                                         typeof (ApplyProgressViewModel),
                                                                     }
                                                     },
                                                 new WizardSection
                                                     {
                                                         Id = "PID_InstallComplete",
                                                         Panes = new List<Type>
                                                                     {
                                                                         typeof (ApplyCompleteViewModel),
                                                                     }
                                                     }
                                             });

                                     // The uninstall flow has no language or folder choice. It
                                     // starts at the uninstall confirmation and then uses the same
                                     // progress and complete panes, under the same section ids, as
                                     // the install flow.
                                     config.AddSequence(InstallerMode.Uninstall)
                                         .FirstPane<UninstallConfirmationViewModel>()
                                         .Sections(new[]
                                             {
                                                 new WizardSection
                                                     {
                                                         Id = "PID_ReadyToUninstall",
                                                         Panes = new List<Type>
                                                                     {
                                                                         typeof (UninstallConfirmationViewModel),
                                                                     }
                                                     },
                                                 new WizardSection
                                                     {
                                                         Id = "PID_InstallProgress",
                                                         Panes = new List<Type>
                                                                     {
                                                                         typeof (ApplyProgressViewModel),
                                                                     }
                                                     },
                                                 new WizardSection
                                                     {
                                                         Id = "PID_InstallComplete",
                                                         Panes = new List<Type>
                                                                     {
                                                                         typeof (ApplyCompleteViewModel)
                                                                     }
                                                     }
                                             });
                                 });

            // launchConfiguration.Mode decides whether the install sequence or the uninstall
            // sequence registered above applies.
            wizard.Mode = launchConfiguration.Mode;
        }

        /// <summary>
        /// Jumps straight to ApplyProgressViewModel, whatever the current pane is, and returns the
        /// model the navigator gives back, typed as IApplyProgress.
        /// </summary>
        public IApplyProgress NavigateToProgressView(IContainer container)
        {
            Log.Info("Switching to progress pane");

            // navigate to progress view
            IWizardNavigator navigator = container.Resolve<IWizardNavigator>();
            return navigator.NavigateTo<ApplyProgressViewModel>();
        }

        /// <summary>
        /// plannedAction, status and restart are not read here. Success, failure and every restart
        /// request all land on the same ApplyCompleteViewModel pane.
        /// </summary>
        public IApplyComplete NavigateToSetupCompleteView(IContainer container, LaunchAction plannedAction,
                                                          int status, ApplyRestart restart)
        {
            Log.Info("Switching to setup complete pane");

            // navigate to setup complete view
            IWizardNavigator navigator = container.Resolve<IWizardNavigator>();
            return navigator.NavigateTo<ApplyCompleteViewModel>();
        }

        /// <summary>
        /// Has no body, so calling it changes nothing. FirstPane in Prepare names the opening pane
        /// of each sequence.
        /// </summary>
        public void NavigateToFirstPane(IContainer container, IBootstrapperLaunchConfiguration launchConfiguration)
        {
        }

        /// <summary>
        /// Has no body, so progress reports passed to this class are dropped.
        /// </summary>
        public void UpdateProgress(IContainer container, string packageId, int overallPercentage, int progressPercentage)
        {
        }

        /// <summary>
        /// Sets Wizard inside the creation callback, so MainWindowViewModel.Sections, which reads
        /// Wizard, has a controller as soon as the model exists. The new model then becomes the
        /// wizard's pane host.
        /// </summary>
        public void Launch(IContainer container, IBootstrapperLaunchConfiguration launchConfiguration)
        {
            IWizardController controller = container.Resolve<IWizardController>();
            IViewModelManager viewModelManager = container.Resolve<IViewModelManager>();

            controller.PaneHost = viewModelManager.CreateViewModelEx(
                (MainWindowViewModel model) => { model.Wizard = controller; });
        }

        /// <summary>
        /// Logs twice and then jumps to SetupCancelledViewModel, whose LaunchFailureLog command can
        /// open the bundle log.
        /// </summary>
        public IApplyComplete NavigateToSetupCancelledView(IContainer container)
        {
            Log.Info("Switching to setup cancelled pane");

            // navigate to setup cancelled view
            IWizardNavigator navigator = container.Resolve<IWizardNavigator>();

            Log.Info("Installation was cancelled by user, show setup cancelled pane");
            return navigator.NavigateTo<SetupCancelledViewModel>();
        }
    }
}
