using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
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
		/// <summary>The arguments the bundle was started with.</summary>
		string[] GetCommandLine();
	}

	/// <summary>A related product Burn found: what its install would do to it, and its version.</summary>
	public class RelatedPackageInformation
	{
		public string ProductCode { get; set; }
		public RelatedOperation Operation { get; set; }
		public Version DetectedVersion { get; set; }
	}

	/// <summary>A package of the bundle as Burn detected it.</summary>
	public class PackageInformation
	{
		public string Id { get; set; }
		public string DisplayName { get; set; }
		public PackageState State { get; set; }
		public RelatedPackageInformation RelatedPackage { get; set; }
		public bool RelatedPackageDetected { get { return RelatedPackage != null; } }
	}

	/// <summary>The bundle's packages by id (null for one Burn did not report).</summary>
	public class PackageCollection
	{
		private readonly Dictionary<string, PackageInformation> _packages = new Dictionary<string, PackageInformation>();

		public PackageInformation this[string id]
		{
			get
			{
				PackageInformation package;
				return id != null && _packages.TryGetValue(id, out package) ? package : null;
			}
		}

		internal PackageInformation GetOrAdd(string id)
		{
			PackageInformation package = this[id];
			if (package == null)
				_packages[id] = package = new PackageInformation { Id = id, DisplayName = id };
			return package;
		}
	}

	/// <summary>The bundle's variables as the panes read and write them.</summary>
	public interface IInstallerCore
	{
		string GetStringVariable(string name);
		void SetStringVariable(string name, string value);
		bool TryGetStringVariable(string name, out string value);
		long GetIntegerVariable(string name);
		void SetIntegerVariable(string name, long value);
		bool TryGetIntegerVariable(string name, out long value);
		Version GetVersionVariable(string name);
		PackageCollection Packages { get; }
		/// <summary>The related bundle Burn found (an older or newer install of this bundle), else null.</summary>
		RelatedPackageInformation DetectedBundle { get; }
		LaunchAction PlannedAction { get; }
		IBootstrapperLaunchConfiguration LaunchConfiguration { get; }
		/// <summary>The licence key given on the command line (LICENSEKEY=...), else null.</summary>
		string LicenseKeyArg { get; }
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

		protected TUi UserInterface { get { return _userInterface; } }
		public PackageCollection Packages { get; } = new PackageCollection();
		public RelatedPackageInformation DetectedBundle { get; private set; }
		public LaunchAction PlannedAction { get { return _plannedAction; } }
		public IBootstrapperLaunchConfiguration LaunchConfiguration { get; private set; }

		public string LicenseKeyArg
		{
			get
			{
				string arg = LaunchConfiguration == null ? null : LaunchConfiguration.GetCommandLine()
					.FirstOrDefault(a => a.StartsWith("LICENSEKEY=", StringComparison.OrdinalIgnoreCase));
				return arg == null ? null : arg.Substring("LICENSEKEY=".Length).Trim('"');
			}
		}

		public abstract void Setup(IBootstrapperLaunchConfiguration launchConfiguration);

		public virtual void NotifyEnvDetectionBegin() { }
		public virtual void NotifyEnvDetectionComplete(IBootstrapperLaunchConfiguration launchConfiguration) { }
		public virtual void NotifyPackageDetectionUpdate(string packageId, PackageState state)
		{
			Log.Info("Package [{0}] detected: {1}", packageId, state);
		}
		public virtual void NotifyPayloadResolutionUpdate(string payloadId, string packageOrContainerId, string downloadSource, string localSource) { }
		public virtual void NotifyPackageExecution(string packageId)
		{
			Log.Info("Executing package [{0}]", packageId);
		}
		public virtual void NotifyMsiActionStart(string actionName, string description)
		{
			Log.Info("Action {0}: {1}", actionName, description);
		}
		public virtual void NotifyMsiActionData(string data0)
		{
			Log.Debug("Action data: {0}", data0);
		}
		public virtual void NotifyFileInstallation(string name, int size, string destinationPath)
		{
			Log.Debug("Installing file {0} ({1} bytes) to {2}", name, size, destinationPath);
		}
		/// <summary>Burn's execute progress: shows it in the progress pane (on the UI thread).</summary>
		public virtual void NotifyProgressUpdate(int overallPercentage, string packageId, int progressPercentage)
		{
			_dispatcher.Invoke(() => _userInterface.UpdateProgress(Container, packageId, overallPercentage, progressPercentage));
		}

		public bool TryGetStringVariable(string name, out string value)
		{
			value = Application.Engine.StringVariables.Contains(name) ? Application.Engine.StringVariables[name] : null;
			return value != null;
		}

		public long GetIntegerVariable(string name)
		{
			return Application.Engine.NumericVariables.Contains(name) ? Application.Engine.NumericVariables[name] : 0;
		}

		public void SetIntegerVariable(string name, long value)
		{
			Application.Engine.NumericVariables[name] = value;
		}

		public bool TryGetIntegerVariable(string name, out long value)
		{
			bool found = Application.Engine.NumericVariables.Contains(name);
			value = found ? Application.Engine.NumericVariables[name] : 0;
			return found;
		}

		public Version GetVersionVariable(string name)
		{
			return Application.Engine.VersionVariables.Contains(name) ? Application.Engine.VersionVariables[name] : null;
		}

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
			// the wizard is now uninstalling (its complete pane tells an uninstall from an install by this)
			if (action == LaunchAction.Uninstall)
				Container.Resolve<IWizardController>().Mode = InstallerMode.Uninstalling;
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
			LaunchConfiguration = launch;
			InstallerCore.Container = Container;
			_dispatcher = Dispatcher.CurrentDispatcher;
			ReadPackageNames();
			Container.Register<IInstallerCore>().FromInstance(this);
			Container.Register<IContainer>().FromInstance(Container);
			Container.Register<Container>().FromInstance(Container);
			Container.Register<InstallerCoreBase<TUi>>().FromInstance(this);
			Container.Register<IWizardController>().FromConcreteType<WizardController>().Scoped(ReuseScope.Container);
			Container.Register<IWizardNavigator>().FromConcreteType<WizardController>().Scoped(ReuseScope.Container);
			Container.Register<IViewModelManager>().FromConcreteType<ViewModelManager>().Scoped(ReuseScope.Container);
			Container.Register<IViewHandler>().FromInstance(new DispatcherViewHandler(_dispatcher));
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
			application.DetectRelatedBundle += (s, e) => DetectedBundle = new RelatedPackageInformation { ProductCode = e.ProductCode, Operation = e.Operation, DetectedVersion = e.Version };
			application.DetectRelatedMsiPackage += (s, e) => Packages.GetOrAdd(e.PackageId).RelatedPackage = new RelatedPackageInformation { ProductCode = e.ProductCode, Operation = e.Operation, DetectedVersion = e.Version };
			application.DetectPackageComplete += (s, e) =>
			{
				Packages.GetOrAdd(e.PackageId).State = e.State;
				NotifyPackageDetectionUpdate(e.PackageId, e.State);
			};
			application.ExecutePackageBegin += (s, e) => NotifyPackageExecution(e.PackageId);
			string msiAction = null;
			application.ExecuteMsiMessage += (s, e) =>
			{
				if (e.MessageType == InstallMessage.ActionStart && e.Data.Count > 1)
				{
					msiAction = e.Data[0];
					NotifyMsiActionStart(e.Data[0], e.Data[1]);
				}
				else if (e.MessageType == InstallMessage.ActionData && e.Data.Count > 0)
				{
					int size;
					// InstallFiles' action data: file, folder, size
					if (msiAction == "InstallFiles" && e.Data.Count > 2 && int.TryParse(e.Data[2], out size))
						NotifyFileInstallation(e.Data[0], size, e.Data[1]);
					else
						NotifyMsiActionData(e.Data[0]);
				}
			};
			application.ResolveSource += (s, e) => NotifyPayloadResolutionUpdate(e.PayloadId, e.PackageOrContainerId, e.DownloadSource, e.LocalSource);
			application.DetectComplete += (s, e) =>
			{
				NotifyEnvDetectionComplete(launch);
				if (launch.DisplayLevel != Display.Full)
				{
					// a windowless user interface (a silent one) walks its panes, which commit their defaults, before the plan
					if (!(_userInterface is System.Windows.Application))
						_dispatcher.Invoke(() => _userInterface.Launch(Container, launch));
					Plan(launch.Action);
				}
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
				NotifyProgressUpdate(e.OverallPercentage, e.PackageId, e.ProgressPercentage);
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

		// the packages' display names from Burn's data file beside the UX assembly
		private void ReadPackageNames()
		{
			string file = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "BootstrapperApplicationData.xml");
			if (!File.Exists(file))
				return;
			var doc = new XmlDocument();
			doc.Load(file);
			foreach (XmlElement package in doc.GetElementsByTagName("WixPackageProperties"))
				Packages.GetOrAdd(package.GetAttribute("Package")).DisplayName = package.GetAttribute("DisplayName");
		}

		public virtual void NavigateToSetupCompleteView(LaunchAction plannedAction, int status, ApplyRestart restart)
		{
			_userInterface.NavigateToSetupCompleteView(Container, plannedAction, status, restart);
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
			public string[] Arguments { get; set; }
			public string[] GetCommandLine() { return Arguments; }
		}

		/// <summary>The installer core to run; OnStartup may set another one (e.g. a silent one).</summary>
		protected IInstallerCore _installerCore;

		protected override void Run()
		{
			var launch = new LaunchConfiguration
			{
				Action = Command.Action,
				DisplayLevel = Command.Display,
				Mode = Command.Action == LaunchAction.Uninstall ? InstallerMode.Uninstall : InstallerMode.Install,
				Arguments = Command.GetCommandLineArgs()
			};
			((IInstallerRunner)Create()).Run(this, launch);
		}

		protected virtual object Create()
		{
			return _installerCore ?? (object)new T();
		}
	}
}
