/*
 * Maintenance pane that shows the uninstall button with navigation buttons disabled; moving on
 * goes straight to the setup progress pane.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class MaintenanceViewModel : WizardPaneModel<MaintenanceViewModel>
	{
		public MaintenanceViewModel()
		{
			base.UninstallButtonEnabled = true;
			base.NavigationButtonsEnabled = false;
		}

		public override void Next(IWizardNavigator navigator)
		{
			navigator.NavigateTo<SetupProgressViewModel>();
		}
	}
}
