/*
 * Drives the installer UI from the WiX bootstrapper's event sequence. Detection picks between the
 * uninstall confirmation view and language selection, a successful plan runs straight into apply,
 * and apply completion either shows a failure view, shows an uninstall completion view or quits
 * the engine. Initialize creates the single instance that Instance returns. Start captures the UI
 * dispatcher and builds the uninstall progress view model that later handlers use. Plan records
 * the chosen action in _plannedAction, and the plan, execute and apply handlers branch on it.
 */
using System;
using System.Globalization;
using MailEssentials.Installer.UX.ViewModels;
using MailEssentials.Installer.UX.Views;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MailEssentials.Logger;
using System.Windows.Threading;
using MailEssentials.Utilities.WPF.Localization;

namespace MailEssentials.Installer.UX.Core
{
    public class InstallerCore : NotifyPropertyChangedBase<InstallerCore>
    {
        /// <summary>
        /// Set only by Initialize, so Instance is null before that call; commands that reach
        /// InstallerCore.Instance.Engine depend on Initialize having run.
        /// </summary>
        private static InstallerCore _instance;
        private readonly BootstrapperApplication _bootstrapper;
        private readonly Engine _engine;
        private static readonly ILogger Log = LogManager.GetLogger("InstallerCore");

        public static InstallerCore Instance
        {
            get
            {
                return _instance;
            }
        }

        public Engine Engine
        {
            get
            {
                return _engine;
            }
        }

        public static void Initialize(BootstrapperApplication ba, Engine engine)
        {
            Log.Info("Initializing bootstrapper core ...");
            _instance = new InstallerCore(ba, engine);
        }

        public bool ShowUi
        {
            get
            {
                // True for full or passive display; any other mode counts as silent, and then a
                // failed apply quits the engine from ApplyComplete.
                return _bootstrapper.Command.Display == Display.Full ||
                       _bootstrapper.Command.Display == Display.Passive;
            }
        }
        /// <summary>
        /// True if our package was found on the target
        /// </summary>
        private bool _packageDetectedOnTarget = false;

        /// <summary>
        /// Helper flag to assert that setup was interrupted
        /// </summary>
        private bool _setupInterrupted = false;

        /// <summary>
        /// The launch action we're currently executing ...
        /// </summary>
        private LaunchAction _plannedAction = LaunchAction.Unknown;

        /// <summary>
        /// Built once in Start and reused: PlanBegin switches to it for an uninstall with UI, and
        /// ExecuteProgress writes percentages into it during any planned uninstall, so both need
        /// Start to have run first.
        /// </summary>
        private TaskProgressViewModel _uninstallingViewModel = null;

        public InstallerCore(BootstrapperApplication bootstrapper, Engine engine)
        {
            _bootstrapper = bootstrapper;
            _engine = engine;
            // Handlers are attached here in the constructor, so nothing is handled until
            // Initialize creates the instance.
            bootstrapper.DetectPackageComplete += BootstrapperOnDetectPackageComplete;
            bootstrapper.DetectComplete += BootstrapperOnDetectComplete;
            bootstrapper.ApplyBegin += BootstrapperOnApplyBegin;
            bootstrapper.ExecuteBegin += BootstrapperOnExecuteBegin;
            bootstrapper.PlanBegin += BootstrapperOnPlanBegin;
            bootstrapper.PlanComplete += BootstrapperOnPlanComplete;
            bootstrapper.ExecuteProgress += BootstrapperOnExecuteProgress;
            bootstrapper.ApplyComplete += BootstrapperOnApplyComplete;
            bootstrapper.ExecuteMsiMessage += BootstrapperOnExecuteMsiMessage;
        }

        private void BootstrapperOnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs args)
        {
            // Compares the first data field of each MSI message with two marker strings; either
            // marker latches _setupInterrupted, and after that ApplyComplete no longer shows a
            // failure view for a non-zero status.
            if ("SetupInterrupted".Equals(args.Data[0]) && _setupInterrupted == false)
            {
                Log.Info("Setup was interrupted by user, skipping any error messages by bootstrapper");
                _setupInterrupted = true;
            }

            if ("SetupCompleteError".Equals(args.Data[0]) && _setupInterrupted == false)
            {
                Log.Info("Setup was interrupted due to an error, skipping any error messages by bootstrapper");
                _setupInterrupted = true;
            }
        }

        private void BootstrapperOnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs args)
        {
            // A package counts as ours when its id starts with maininstall and its state is
            // Present; the flag only ever turns on, and DetectComplete uses it to offer uninstall
            // instead of a fresh install.
            if (args.PackageId.StartsWith("maininstall") && args.State == PackageState.Present)
            {
                _packageDetectedOnTarget = true;
            }
        }

        private void BootstrapperOnApplyComplete(object sender, ApplyCompleteEventArgs applyCompleteEventArgs)
        {
            Log.Info("OnApplyComplete >>");
            // A non-zero status with no interruption marker shows a modal failure view; the
            // restart variant is used when Restart is anything other than None.
            if (applyCompleteEventArgs.Status != 0 && _setupInterrupted == false)
            {
                Log.Info("Installation exitted with a failure, but user did not interrupt ...");
                if (applyCompleteEventArgs.Restart != ApplyRestart.None)
                {
                    ViewHostController.LoadViewModel<ApplyFailureRestartViewModel>(model =>
                    {
                        model.ApplyCompleteArgs = applyCompleteEventArgs;
                        model.StatusCode = applyCompleteEventArgs.Status;
                    }, modal: true);
                }
                else
                {
                    ViewHostController.LoadViewModel<ApplyFailureViewModel>(model =>
                    {
                        model.ApplyCompleteArgs = applyCompleteEventArgs;
                        model.StatusCode = applyCompleteEventArgs.Status;
                    }, modal: true);
                }
                // In silent modes the engine is told to quit with the failure status right after
                // the failure view is loaded.
                if (!ShowUi)
                    Engine.Quit(applyCompleteEventArgs.Status);
            }
            else
            {
                // Reached on success or after an interruption marker: a planned uninstall ends on
                // a completion view, and any other action quits with the apply status, which can
                // still be non-zero when setup was interrupted.
                if (this._plannedAction == LaunchAction.Uninstall)
                {
                    ViewHostController.LoadViewModel<SetupCompleteViewModel>(x =>
                    {
                        x.Id = "taskUninstalling";
                    });
                }
                else
                {
                    Log.Info("Apply complete, shutting down installer");
                    Engine.Quit(applyCompleteEventArgs.Status);
                }
            }
        }

        private void BootstrapperOnExecuteProgress(object sender, ExecuteProgressEventArgs args)
        {
            // Progress reaches the UI only when the planned action is Uninstall; Result.None
            // leaves the engine's default handling in place.
            if (this._plannedAction == LaunchAction.Uninstall) this._uninstallingViewModel.Progress = args.ProgressPercentage;
            args.Result = Result.None;
        }

        private void BootstrapperOnPlanBegin(object sender, PlanBeginEventArgs planBeginEventArgs)
        {
            // An uninstall with UI reuses the determinate progress view prepared in Start.
            // Otherwise an indeterminate task view is loaded, with taskPreparingToInstall for
            // Install and taskWaiting for every other action.
            if (this._plannedAction == LaunchAction.Uninstall && ShowUi)
            {
                ViewHostController.SwitchView(this._uninstallingViewModel);
            }
            else
            {
                string taskId = "taskWaiting";
                switch (_plannedAction)
                {
                    case LaunchAction.Install:
                        taskId = "taskPreparingToInstall";
                        break;
                }

                ViewHostController.LoadViewModel<TaskProgressViewModel>(delegate(TaskProgressViewModel x)
                {
                    x.Id = taskId;
                    x.IsIndeterminate = true;
                });
            }
        }

        private void BootstrapperOnPlanComplete(object sender, PlanCompleteEventArgs planCompleteEventArgs)
        {
            // Success moves straight on to Apply with no parent window handle; a failure quits the
            // engine with that status, logged in hex.
            if (planCompleteEventArgs.Status == 0)
            {
                Engine.Apply(IntPtr.Zero);
            }
            else
            {
                Log.Error("Planning failed - {0:X}", planCompleteEventArgs.Status);
                Engine.Quit(planCompleteEventArgs.Status);
            }
        }

        private void BootstrapperOnExecuteBegin(object sender, ExecuteBeginEventArgs executeBeginEventArgs)
        {
            // For every action except Uninstall the view host is hidden once execution begins; an
            // uninstall keeps its progress view visible.
            if (this._plannedAction == LaunchAction.Uninstall) return;

            ViewHostController.Hide();
        }

        private void BootstrapperOnDetectComplete(object sender, DetectCompleteEventArgs detectCompleteEventArgs)
        {
            try
            {
                // TRANSFORMID is the variable StartInstallCommand fills from the chosen language.
                // A non-empty value switches the UI dictionary to that culture, and any exception,
                // such as from an unknown culture name, is logged while detection handling goes
                // on.
                string transformId = Engine.StringVariables["TRANSFORMID"];
                Log.Info("Trying to switch UI dictionary to '{0}'", transformId ?? "null");
                if (!String.IsNullOrEmpty(transformId))
                    LocalizationCore.SwitchDictionary(new CultureInfo(transformId));
            }
            catch (Exception)
            {
                Log.Error("Failed to switch dictionaries");
            }

            // A command-line uninstall asks for confirmation only in Full display. Passive or
            // silent runs plan through the engine directly, not through Plan, so _plannedAction
            // stays Unknown: PlanBegin shows taskWaiting, ExecuteBegin hides the view and
            // ApplyComplete quits.
            if (_bootstrapper.Command.Action == LaunchAction.Uninstall)
            {
                if (_bootstrapper.Command.Display == Display.Full)
                {
                    Log.Info("Uninstall action detected, start uninstall ui");
                    ViewHostController.LoadView<UninstallConfirmView>();
                }
                else
                {
                    Log.Info("Uninstall action detected, but no UI required");
                    _bootstrapper.Engine.Plan(LaunchAction.Uninstall);
                }
            }
            else
            {
                // For other actions, a successful detect shows uninstall confirmation when our
                // package is present and language selection for a new install otherwise; a failed
                // detect quits the engine with its status.
                if (detectCompleteEventArgs.Status == 0)
                {
                    if (this._packageDetectedOnTarget)
                    {
                        Log.Info("Uninstall action detected, start uninstall ui");
                        ViewHostController.LoadView<UninstallConfirmView>();
                    }
                    else
                    {
                        Log.Info("Invoking installation UI for a new install");
                        ViewHostController.LoadViewModel<LanguageSelectionViewModel>(null);
                    }
                }
                else
                {
                    Log.Warn("Something's up with the detection logic");
                    Engine.Quit(detectCompleteEventArgs.Status);
                }
            }
        }

        private void BootstrapperOnApplyBegin(object sender, ApplyBeginEventArgs applyBeginEventArgs)
        {
        }

        public void Start()
        {
            Log.Info("Storing UI Dispatcher");
            // Captures the calling thread's dispatcher, so Start has to run on the UI thread;
            // NotifyPropertyChangedBase marshals notifications onto this dispatcher.
            ViewModelManager.UiDispatcher = Dispatcher.CurrentDispatcher;
            this._uninstallingViewModel = ViewModelManager.CreateViewModel<TaskProgressViewModel>(x =>
            {
                x.Id = "taskUninstalling";
                x.IsIndeterminate = false;
                x.Maximum = 100;
                x.Minimum = 0;
                x.Progress = 0;
                x.HasSubProgress = false;
            });
            // Any failure while setting up the view host is logged and then rethrown to the
            // caller.
            try
            {
                Log.Info("Setting up view host");
                ViewHostController.Initialize(Engine);
                ViewHostController.LoadViewModel<TaskProgressViewModel>(x =>
                {   
                    x.Id = "taskInitializing";
                    x.IsIndeterminate = true;
                });
            }
            catch (Exception ex)
            {
                Log.Error("Exception: {0}", ex);
                throw;
            }
        }

        public void Plan(LaunchAction launchAction)
        {
            // Stored before calling the engine so that the plan, execute and apply handlers can
            // branch on the action.
            this._plannedAction = launchAction;
            Log.Info("Planning [{0}]", launchAction);
            Engine.Plan(launchAction);
        }
    }
}
