using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Logger;
using IContainer = MailEssentials.Utilities.Composition.IContainer;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MailEssentials.Installer.Bootstrapper.Ux
{
	public abstract class NotifyPropertyChangedBase<T> : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(Expression<Func<T, object>> property)
		{
			System.Linq.Expressions.Expression body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)body).Member.Name));
		}

		protected void OnPropertyChanged<TProperty>(Expression<Func<T, TProperty>> property)
		{
			System.Linq.Expressions.Expression body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)body).Member.Name));
		}
	}

}

namespace MailEssentials.Installer.Bootstrapper.Ux.ViewModelling
{
	public abstract class ViewModelBase<T> : NotifyPropertyChangedBase<T>
	{
		protected static readonly ILoggerEx Log = LogManager.GetLogger(typeof(T).Name);

		public IContainer Container { get; set; }
	}

	/// <summary>Runs work on the thread of the installer's windows (Burn's events come on its engine thread).</summary>
	public interface IViewHandler
	{
		void InvokeOnUiThread(Action action);
	}

	public class DispatcherViewHandler : IViewHandler
	{
		private readonly System.Windows.Threading.Dispatcher _dispatcher;

		public DispatcherViewHandler(System.Windows.Threading.Dispatcher dispatcher)
		{
			_dispatcher = dispatcher;
		}

		public void InvokeOnUiThread(Action action)
		{
			if (_dispatcher.CheckAccess())
				action();
			else
				_dispatcher.Invoke(action);
		}
	}

	public interface IViewModelManager
	{
		/// <summary>Resolves the view model, lets the caller set it up, then shows its view (the class named like it without "Model").</summary>
		T CreateViewModelEx<T>(Action<T> setup);
	}

	public class ViewModelManager : IViewModelManager
	{
		public IContainer Container { get; set; }

		public T CreateViewModelEx<T>(Action<T> setup)
		{
			T model = Container.Resolve<T>();
			setup(model);
			Type viewType = typeof(T).Assembly.GetTypes().FirstOrDefault(t => t.Name + "Model" == typeof(T).Name);
			var window = viewType == null ? null : Activator.CreateInstance(viewType) as Window;
			if (window != null)
			{
				window.DataContext = model;
				window.Show();
			}
			return model;
		}
	}
}

namespace MailEssentials.Installer.Bootstrapper.Ux.Messaging
{
	/// <summary>Hands a message to every listener registered for its type.</summary>
	public static class Messenger
	{
		private static readonly List<Delegate> Listeners = new List<Delegate>();

		public static void RegisterListener<T>(Action<T> listener)
		{
			Listeners.Add(listener);
		}

		public static void Transmit<T>(T message)
		{
			foreach (Action<T> listener in Listeners.OfType<Action<T>>().ToList())
				listener(message);
		}
	}
}

namespace MailEssentials.Installer.Bootstrapper.Messages
{
	public class LanguageChangedMessage
	{
		public string Language { get; set; }
	}
}

namespace MailEssentials.Installer.Bootstrapper.Ux
{
	public abstract class BaseCommand : ICommand
	{
		protected readonly ILoggerEx Log = LogManager.GetLogger("Command");

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public virtual bool CanExecute(object parameter) { return true; }

		void ICommand.Execute(object parameter) { Execute(); }

		public abstract void Execute();
	}

	/// <summary>A command that takes the binding's CommandParameter as a T.</summary>
	public abstract class BaseCommand<T> : ICommand
	{
		protected readonly ILoggerEx Log = LogManager.GetLogger("Command");

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public virtual bool CanExecute(object parameter) { return true; }

		void ICommand.Execute(object parameter) { Execute((T)parameter); }

		public abstract void Execute(T parameter);
	}
}

namespace MailEssentials.Installer.Bootstrapper.Commands
{
	/// <summary>Leaves the installer with ExitCode (after asking, when ShowWarning is set).</summary>
	public class ExitInstallCommand : Ux.BaseCommand
	{
		public IInstallerCore Installer { get; set; }
		public bool ShowWarning { get; set; }
		public int ExitCode { get; set; } = 1602;

		public override void Execute()
		{
			if (ShowWarning && MessageBox.Show("Are you sure you want to cancel the setup?", "Setup", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
				return;
			Log.Info("Exiting installer with code {0}", ExitCode);
			Installer.Quit(ExitCode);
		}
	}

	/// <summary>Applies the wizard's choice (the Modify/maintenance path): commits the current pane, then plans and applies the bundle's launch action.</summary>
	public class ApplyCommand : Ux.BaseCommand
	{
		public IInstallerCore Installer { get; set; }
		public IWizardController Wizard { get; set; }

		public override void Execute()
		{
			Wizard.CurrentPane?.Commit();
			Installer.Plan(Wizard.Mode == InstallerMode.Uninstalling ? LaunchAction.Uninstall : Installer.LaunchConfiguration.Action);
		}
	}

	/// <summary>Commits the current pane and starts Burn's plan and apply for the wizard's mode.</summary>
	public class StartInstallCommand : Ux.BaseCommand
	{
		public IInstallerCore Installer { get; set; }
		public IWizardController Wizard { get; set; }

		public override void Execute()
		{
			Wizard.CurrentPane?.Commit();
			Installer.Plan(Wizard.Mode == InstallerMode.Install ? LaunchAction.Install : LaunchAction.Uninstall);
		}
	}
}
