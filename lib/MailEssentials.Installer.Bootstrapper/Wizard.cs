using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using MailEssentials.Installer.Bootstrapper.Ux;
using MailEssentials.Installer.Bootstrapper.Ux.ViewModelling;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Bootstrapper.Wizard
{
	[Flags]
	public enum PaneType
	{
		is_Control = 1,
		is_Navigation = 2,
		is_Localization = 4,
		is_Install = 8,
		is_Header = 16
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class PaneOptionsAttribute : Attribute
	{
		public PaneOptionsAttribute()
		{
		}

		public PaneOptionsAttribute(string paneId, PaneType type = PaneType.is_Control | PaneType.is_Navigation)
		{
			PaneId = paneId;
			Type = type;
		}

		public string PaneId { get; set; }
		public PaneType Type { get; set; }
	}

	/// <summary>The wizard makes a new model each time it shows this pane (others are kept and shown again as left).</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DoNotCacheAttribute : Attribute
	{
	}

	public class WizardSection
	{
		public string Id { get; set; }
		public List<Type> Panes { get; set; }
	}

	/// <summary>The XAML base of a wizard pane's view.</summary>
	public class WizardPane : UserControl
	{
	}

	public interface IWizardPaneModel
	{
		IWizardController WizardController { get; set; }
		object View { get; set; }
		void Setup();
		void Commit();
		bool Validated();
		void Next(IWizardNavigator navigator);
	}

	public interface IWizardPaneHost
	{
		void LoadPane(IWizardPaneModel pane);
	}

	public interface IWizardNavigator
	{
		T NavigateTo<T>() where T : IWizardPaneModel;
	}

	public interface IWizardController
	{
		InstallerMode Mode { get; set; }
		IWizardPaneHost PaneHost { get; set; }
		IWizardPaneModel CurrentPane { get; }
		void Configure(Action<WizardConfiguration> configure);
		IEnumerable<WizardSection> GetSections();
		void NotifyPaneChange();
		void Next();
		void Previous();
		/// <summary>Silent runs: takes Next on each pane in turn until a pane leads nowhere new.</summary>
		void ExecuteAllNext();
	}

	public class WizardSequence
	{
		internal Type First;
		internal WizardSection[] SectionList = new WizardSection[0];

		public WizardSequence FirstPane<T>() where T : IWizardPaneModel
		{
			First = typeof(T);
			return this;
		}

		public WizardSequence Sections(IEnumerable<WizardSection> sections)
		{
			SectionList = sections.ToArray();
			return this;
		}
	}

	/// <summary>The panes (view model → view), and the pane sequence of each installer mode.</summary>
	public class WizardConfiguration
	{
		internal readonly Dictionary<Type, Type> Views = new Dictionary<Type, Type>();
		internal readonly Dictionary<InstallerMode, WizardSequence> Sequences = new Dictionary<InstallerMode, WizardSequence>();

		public void UseDefaultProgressAndCompleteWithCustomViews<TProgressView, TCompleteView>()
		{
			Views[typeof(ApplyProgressViewModel)] = typeof(TProgressView);
			Views[typeof(ApplyCompleteViewModel)] = typeof(TCompleteView);
		}

		/// <summary>Every pane model (PaneOptions) with its view: XxxViewModel → XxxPane.</summary>
		public void DiscoverPanesInAssembly(Assembly assembly)
		{
			Type[] types = assembly.GetTypes();
			foreach (Type model in types.Where(t => typeof(IWizardPaneModel).IsAssignableFrom(t) && !t.IsAbstract))
			{
				string name = model.Name.Replace("ViewModel", "Pane");
				Type view = types.FirstOrDefault(t => t.Name == name && typeof(UserControl).IsAssignableFrom(t));
				if (view != null)
					Views[model] = view;
			}
		}

		public WizardSequence AddSequence(InstallerMode mode)
		{
			return Sequences[mode] = new WizardSequence();
		}
	}

	/// <summary>Walks the panes: shows a pane in the host, commits it and asks it for the next one.</summary>
	public class WizardController : IWizardController, IWizardNavigator
	{
		private readonly WizardConfiguration _configuration = new WizardConfiguration();
		private readonly Stack<IWizardPaneModel> _history = new Stack<IWizardPaneModel>();
		private readonly Dictionary<Type, IWizardPaneModel> _panes = new Dictionary<Type, IWizardPaneModel>();
		private IWizardPaneHost _paneHost;

		public Container Container { get; set; }
		public InstallerMode Mode { get; set; }
		public IWizardPaneModel CurrentPane { get; private set; }

		public IWizardPaneHost PaneHost
		{
			get { return _paneHost; }
			set
			{
				_paneHost = value;
				WizardSequence sequence;
				if (_configuration.Sequences.TryGetValue(Mode, out sequence) && sequence.First != null)
					NavigateTo(sequence.First);
			}
		}

		public void Configure(Action<WizardConfiguration> configure)
		{
			configure(_configuration);
		}

		public IEnumerable<WizardSection> GetSections()
		{
			WizardSequence sequence;
			return _configuration.Sequences.TryGetValue(Mode, out sequence) ? sequence.SectionList : new WizardSection[0];
		}

		public void NotifyPaneChange()
		{
			System.Windows.Input.CommandManager.InvalidateRequerySuggested();
		}

		public void Next()
		{
			if (CurrentPane == null || !CurrentPane.Validated())
				return;
			CurrentPane.Commit();
			CurrentPane.Next(this);
		}

		public void ExecuteAllNext()
		{
			IWizardPaneModel pane;
			do
			{
				pane = CurrentPane;
				Next();
			}
			while (CurrentPane != null && CurrentPane != pane);
		}

		public void Previous()
		{
			if (_history.Count == 0)
				return;
			CurrentPane = _history.Pop();
			Show(CurrentPane);
		}

		public T NavigateTo<T>() where T : IWizardPaneModel
		{
			return (T)NavigateTo(typeof(T));
		}

		private IWizardPaneModel NavigateTo(Type model)
		{
			IWizardPaneModel pane;
			if (!_panes.TryGetValue(model, out pane))
			{
				pane = (IWizardPaneModel)Container.Resolve(model);
				if (!model.IsDefined(typeof(DoNotCacheAttribute), true))
					_panes[model] = pane;
			}
			pane.WizardController = this;
			pane.Setup();
			if (CurrentPane != null)
				_history.Push(CurrentPane);
			CurrentPane = pane;
			Show(pane);
			return pane;
		}

		private void Show(IWizardPaneModel pane)
		{
			Type view;
			if (pane.View == null && _configuration.Views.TryGetValue(pane.GetType(), out view))
			{
				var control = (UserControl)Activator.CreateInstance(view);
				control.DataContext = pane;
				pane.View = control;
			}
			_paneHost?.LoadPane(pane);
		}
	}

	/// <summary>A wizard pane's model: set up when shown, validated and committed on Next.</summary>
	public abstract class WizardPaneModel<T> : ViewModelBase<T>, IWizardPaneModel
	{
		public IWizardController WizardController { get; set; }
		public object View { get; set; }
		public bool NavigationButtonsEnabled { get; set; } = true;
		public bool InstallButtonEnabled { get; set; }
		public bool UninstallButtonEnabled { get; set; }

		private bool _nextButtonEnabled = true;
		private bool _backButtonEnabled = true;
		private bool _finishButtonEnabled;
		private bool _nextButtonHidden;
		private bool _backButtonHidden;

		/// <summary>The installer runs without its window (Burn's display level is not Full): panes take their defaults.</summary>
		public bool IsSilent
		{
			get
			{
				var installer = Container == null ? null : Container.Resolve<IInstallerCore>();
				return installer != null && installer.LaunchConfiguration != null
					&& installer.LaunchConfiguration.DisplayLevel != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full;
			}
		}

		public bool NextButtonEnabled
		{
			get { return _nextButtonEnabled; }
			set { _nextButtonEnabled = value; OnPropertyChanged(x => ((WizardPaneModel<T>)(object)x).NextButtonEnabled); }
		}

		public bool BackButtonEnabled
		{
			get { return _backButtonEnabled; }
			set { _backButtonEnabled = value; OnPropertyChanged(x => ((WizardPaneModel<T>)(object)x).BackButtonEnabled); }
		}

		public bool FinishButtonEnabled
		{
			get { return _finishButtonEnabled; }
			set { _finishButtonEnabled = value; OnPropertyChanged(x => ((WizardPaneModel<T>)(object)x).FinishButtonEnabled); }
		}

		public bool NextButtonHidden
		{
			get { return _nextButtonHidden; }
			set { _nextButtonHidden = value; OnPropertyChanged(x => ((WizardPaneModel<T>)(object)x).NextButtonHidden); }
		}

		public bool BackButtonHidden
		{
			get { return _backButtonHidden; }
			set { _backButtonHidden = value; OnPropertyChanged(x => ((WizardPaneModel<T>)(object)x).BackButtonHidden); }
		}

		public virtual void Setup() { }
		public virtual void Commit() { }
		public virtual bool Validated() { return true; }
		public virtual void Next(IWizardNavigator navigator) { }
	}

	public interface IApplyProgress
	{
		string Package { get; set; }
		int Progress { get; set; }
		int PackageProgress { get; set; }
	}

	public interface IApplyComplete
	{
	}

	public class NextWizardPaneCommand : BaseCommand
	{
		public IWizardController Wizard { get; set; }

		public override void Execute()
		{
			Wizard.Next();
		}
	}

	public class PreviousWizardPaneCommand : BaseCommand
	{
		public IWizardController Wizard { get; set; }

		public override void Execute()
		{
			Wizard.Previous();
		}
	}
}

namespace MailEssentials.Installer.Bootstrapper.Wizard.StandardModels
{
	public interface IDestinationFolderViewModel
	{
		string DestinationFolder { get; set; }
	}

	public class ApplyProgressViewModel<T> : WizardPaneModel<T>, IApplyProgress
	{
		private string _package;
		private int _progress;
		private int _packageProgress;

		public ApplyProgressViewModel()
		{
			NavigationButtonsEnabled = false;
		}

		public string Package
		{
			get { return _package; }
			set { _package = value; OnPropertyChanged(x => ((IApplyProgress)x).Package); }
		}

		public int Progress
		{
			get { return _progress; }
			set { _progress = value; OnPropertyChanged(x => ((IApplyProgress)x).Progress); }
		}

		public int PackageProgress
		{
			get { return _packageProgress; }
			set { _packageProgress = value; OnPropertyChanged(x => ((IApplyProgress)x).PackageProgress); }
		}
	}

	public class ApplyProgressViewModel : ApplyProgressViewModel<ApplyProgressViewModel>
	{
	}

	public class ApplyCompleteViewModel<T> : WizardPaneModel<T>, IApplyComplete
	{
	}

	public class ApplyCompleteViewModel : ApplyCompleteViewModel<ApplyCompleteViewModel>
	{
	}
}
