/*
 * Warning pane whose Next chooses the following pane from installer variables.
 */
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils.Commands;
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class SyncAgentWarningViewModel : WizardPaneModel<SyncAgentWarningViewModel>
	{
		public IInstallerCore Installer
		{
			get;
			set;
		}

		public LaunchUrlStringCommand LaunchUrlCommand
		{
			get;
			set;
		}

		public override void Next(IWizardNavigator navigator)
		{
			long newerBuild;
			// The presence of NEWER_BUILD_ID alone, whatever its value, routes to the new build
			// pane first.
			if (this.Installer.TryGetIntegerVariable("NEWER_BUILD_ID", out newerBuild))
			{
				navigator.NavigateTo<NewBuildDetectedViewModel>();
				return;
			}
			long isMajorUpgrade;
			// Otherwise the order matches the new build pane: major upgrade to licensing, plain
			// upgrade to email configuration, anything else to licensing.
			if (this.Installer.TryGetIntegerVariable("ISMAJORUPGRADE", out isMajorUpgrade) && isMajorUpgrade == 1L)
			{
				navigator.NavigateTo<LicenseKeyViewModel>();
				return;
			}
			long isUpgrade;
			if (this.Installer.TryGetIntegerVariable("ISUPGRADE", out isUpgrade) && isUpgrade == 1L)
			{
				navigator.NavigateTo<EmailConfigurationViewModel>();
				return;
			}
			navigator.NavigateTo<LicenseKeyViewModel>();
			return;
		}
	}
}
