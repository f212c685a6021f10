/*
 * View model for the main window. It holds the wizard controller and the window's navigation and
 * exit commands. Initialize expects ExitInstallCommand to be set beforehand and switches it to
 * show a warning. It then resolves a second exit command from the container, which exits with code
 * 0 and no warning.
 */
using System.Windows;
using MailEssentials.Installer.Bootstrapper.Commands;
using MailEssentials.Installer.Bootstrapper.Ux.ViewModelling;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Common;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class MainWindowViewModel : ViewModelBase<MainWindowViewModel>, IWizardPaneHost, IInitializable
	{
		public IWizardController Wizard { get; set; }

		public void LoadPane(IWizardPaneModel pane)
		{
		}

		#region Commands
		public ExitInstallCommand ExitInstallCommand { get; set; }
		public ExitInstallCommand ExitInstallCommandWithoutWarning { get; set; }
		public StartInstallCommand StartInstallCommand { get; set; }
		public ApplyCommand ApplyCommand { get; set; }
		public NextWizardPaneCommand NextWizardPaneCommand { get; set; }
		public PreviousWizardPaneCommand PreviousWizardPaneCommand { get; set; }
		#endregion

		#region C'tor
		public MainWindowViewModel()
		{
		}
		#endregion
		
		#region Interface IInitializable implementation
		public void Initialize()
		{
			Log.Info("Initializing main window viewmodel");
			ExitInstallCommand.ShowWarning = true;

			// This second instance is set to exit without a prompt and with exit code 0.
			ExitInstallCommandWithoutWarning = Container.Resolve<ExitInstallCommand>();
			ExitInstallCommandWithoutWarning.ShowWarning = false;
			ExitInstallCommandWithoutWarning.ExitCode = 0;

			Log.Info("Initializing main window viewmodel ... done");
		}
		#endregion
	}
}
