/*
 * End pane of the wizard: only Finish is enabled, Next and Back are hidden, and Next does nothing,
 * so the installer can only be closed from here.
 */
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils.Commands;
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class UnsupportedVersionsViewModel : WizardPaneModel<UnsupportedVersionsViewModel>
	{
		public LaunchUrlStringCommand LaunchUrlCommand { get; set; }

		public UnsupportedVersionsViewModel()
		{
			FinishButtonEnabled = true;
			NavigationButtonsEnabled = false;
			
			NextButtonHidden = true;
			BackButtonHidden = true;
		}

		public override void Next(IWizardNavigator navigator)
		{
			// Nothing to do
		}
	}
}
