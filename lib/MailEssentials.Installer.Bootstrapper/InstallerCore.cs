using System;
using System.Windows.Threading;
using MailEssentials.Installer.Bootstrapper.Commands;
using MailEssentials.Installer.Bootstrapper.Ux.ViewModelling;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;
using MailEssentials.Logger;
using MailEssentials.Utilities.Composition;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MailEssentials.Installer.Bootstrapper
{
	public enum InstallerMode
	{
		Install,
		Uninstall,
		Uninstalling
	}

	/// <summary>What Burn was started with.</summary>
	public interface IBootstrapperLaunchConfiguration
	{
		InstallerMode Mode { get; }
		LaunchAction Action { get; }
		Display DisplayLevel { get; }
	}

	/// <summary>The bundle's variables as the panes read and write them.</summary>
	public interface IInstallerCore
	{
		string GetStringVariable(string name);
		void SetStringVariable(string name, string value);
		string FormatString(string format);
		void Plan(LaunchAction action);
		void Quit(int exitCode);
	}

	/// <summary>The bootstrapper's window: sets up its wizard, shows it and its progress/complete panes.</summary>
	public interface IBootstrapperUserInterface
	{
		void Prepare(IContainer container, IBootstrapperLaunchConfiguration launchConfiguration);
		void Launch(IContainer container, IBootstrapperLaunchConfiguration launchConfiguration);
		void NavigateToFirstPane(IContainer container, IBootstrapperLaunchConfiguration launchConfiguration);
		IApplyProgress NavigateToProgressView(IContainer container);
		IApplyComplete NavigateToSetupCompleteView(IContainer container, LaunchAction plannedAction, int status, ApplyRestart restart);
		IApplyComplete NavigateToSetupCancelledView(IContainer container);
		void UpdateProgress(IContainer container, string packageId, int overallPercentage, int progressPercentage);
	}

	/// <summary>
	/// A bundle's installer: the Burn engine's variables, and the steps detect → plan → apply, with the
	/// user interface told of each. Derived bootstrappers override the Notify* steps.
	/// </summary>
	internal interface IInstallerRunner
	{
		void Run(BootstrapperApplication application, IBootstrapperLaunchConfiguration launch);
	}

	public abstract class InstallerCoreBase<TUi> : IInstallerCore, IInstallerRunner where TUi : IBootstrapperUserInterface, new()
	{
		protected readonly ILoggerEx Log = LogManager.GetLogger("InstallerCore");
		internal BootstrapperApplication Application;
		protected readonly TUi _userInterface = new TUi();
		private LaunchAction _plannedAction;
		private IApplyProgress _progress;
		// Burn raises its events on its engine thread; the panes live on the UI thread
		private Dispatcher _dispatcher;

		public Container Container { get; } = new Container();

		public abstract void Setup(IBootstrapperLaunchConfiguration launchConfiguration);

		public virtual void NotifyEnvDetectionBegin() { }
		public virtual void NotifyEnvDetectionComplete(IBootstrapperLaunchConfiguration launchConfiguration) { }
		public virtual void NotifyPackageDetectionUpdate(string packageId, PackageState state)
		{
			Log.Info("Package [{0}] detected: {1}", packageId, state);
		}
		public virtual void NotifyPayloadResolutionUpdate(string payloadId, string packageOrContainerId, string downloadSource, string localSource) { }

		public string GetStringVariable(string name)
		{
			return Application.Engine.StringVariables.Contains(name) ? Application.Engine.StringVariables[name] : null;
		}

		public void SetStringVariable(string name, string value)
		{
			Application.Engine.StringVariables[name] = value;
		}

		public string FormatString(string format)
		{
			return Application.Engine.FormatString(format);
		}

		/// <summary>Plans the launch action (the wizard's install/uninstall button), then applies it.</summary>
		public void Plan(LaunchAction action)
		{
			_plannedAction = action;
			Application.Engine.Plan(action);
		}

		public void Quit(int exitCode)
		{
			Application.Engine.Quit(exitCode);
			_dispatcher.InvokeShutdown();
		}

		void IInstallerRunner.Run(BootstrapperApplication application, IBootstrapperLaunchConfiguration launch)
		{
			Application = application;
			_dispatcher = Dispatcher.CurrentDispatcher;
			Container.Register<IInstallerCore>().FromInstance(this);
			Container.Register<IContainer>().FromInstance(Container);
			Container.Register<Container>().FromInstance(Container);
			Container.Register<InstallerCoreBase<TUi>>().FromInstance(this);
			Container.Register<IWizardController>().FromConcreteType<WizardController>().Scoped(ReuseScope.Container);
			Container.Register<IWizardNavigator>().FromConcreteType<WizardController>().Scoped(ReuseScope.Container);
			Container.Register<IViewModelManager>().FromConcreteType<ViewModelManager>().Scoped(ReuseScope.Container);
			Container.Register<ApplyProgressViewModel>().Scoped(ReuseScope.Container);
			Container.Register<ApplyCompleteViewModel>().Scoped(ReuseScope.Container);
			Container.Register<ExitInstallCommand>();
			Container.Register<StartInstallCommand>();
			Container.Register<NextWizardPaneCommand>();
			Container.Register<PreviousWizardPaneCommand>();
			// the UI assembly's view models and commands, resolved by the wizard and injected into each other
			foreach (Type type in _userInterface.GetType().Assembly.GetTypes())
				if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type.GetConstructor(Type.EmptyTypes) != null)
					Container.Register(type);
			Setup(launch);

			application.DetectBegin += (s, e) => NotifyEnvDetectionBegin();
			application.DetectPackageComplete += (s, e) => NotifyPackageDetectionUpdate(e.PackageId, e.State);
			application.ResolveSource += (s, e) => NotifyPayloadResolutionUpdate(e.PayloadId, e.PackageOrContainerId, e.DownloadSource, e.LocalSource);
			application.DetectComplete += (s, e) =>
			{
				NotifyEnvDetectionComplete(launch);
				if (launch.DisplayLevel != Display.Full)
					Plan(launch.Action);
			};
			application.PlanComplete += (s, e) =>
			{
				if (e.Status >= 0)
				{
					_dispatcher.Invoke(() => _progress = _userInterface.NavigateToProgressView(Container));
					Application.Engine.Apply(IntPtr.Zero);
				}
				else
					_dispatcher.Invoke(() => NavigateToSetupCompleteView(_plannedAction, e.Status, ApplyRestart.None));
			};
			application.ExecuteProgress += (s, e) =>
			{
				if (_progress != null)
				{
					_progress.Package = e.PackageId;
					_progress.Progress = e.OverallPercentage;
					_progress.PackageProgress = e.ProgressPercentage;
				}
				_dispatcher.Invoke(() => _userInterface.UpdateProgress(Container, e.PackageId, e.OverallPercentage, e.ProgressPercentage));
			};
			application.ApplyComplete += (s, e) =>
			{
				_dispatcher.Invoke(() => NavigateToSetupCompleteView(_plannedAction, e.Status, e.Restart));
				if (launch.DisplayLevel != Display.Full)
					Quit(e.Status);
			};

			_userInterface.Prepare(Container, launch);
			Application.Engine.Detect();
			if (launch.DisplayLevel == Display.Full)
			{
				_userInterface.Launch(Container, launch);
				_userInterface.NavigateToFirstPane(Container, launch);
			}
			Dispatcher.Run();
		}

		public virtual IApplyComplete NavigateToSetupCompleteView(LaunchAction plannedAction, int status, ApplyRestart restart)
		{
			return _userInterface.NavigateToSetupCompleteView(Container, plannedAction, status, restart);
		}
	}

	/// <summary>The class Burn creates (named in BootstrapperCore.config): runs the installer core T.</summary>
	public abstract class BootstrapperApplicationBridge<T> : BootstrapperApplication where T : new()
	{
		private sealed class LaunchConfiguration : IBootstrapperLaunchConfiguration
		{
			public InstallerMode Mode { get; set; }
			public LaunchAction Action { get; set; }
			public Display DisplayLevel { get; set; }
		}

		protected override void Run()
		{
			var launch = new LaunchConfiguration
			{
				Action = Command.Action,
				DisplayLevel = Command.Display,
				Mode = Command.Action == LaunchAction.Uninstall ? InstallerMode.Uninstall : InstallerMode.Install
			};
			((IInstallerRunner)Create()).Run(this, launch);
		}

		protected virtual object Create()
		{
			return new T();
		}
	}
}
