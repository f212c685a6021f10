/*
 * Confirmation pane that enables the uninstall button with navigation buttons disabled; proceeding
 * goes to the apply progress pane to run the uninstall.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class UninstallConfirmationViewModel : WizardPaneModel<UninstallConfirmationViewModel>
	{
		public UninstallConfirmationViewModel()
		{
			base.UninstallButtonEnabled = true;
			base.NavigationButtonsEnabled = false;
		}

		public override void Next(IWizardNavigator navigator)
		{
			navigator.NavigateTo<ApplyProgressViewModel>();
		}
	}
}
