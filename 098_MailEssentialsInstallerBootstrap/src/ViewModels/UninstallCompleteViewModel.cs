/*
 * Completion pane after uninstalling; its Next does nothing, so no pane follows it.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class UninstallCompleteViewModel : ApplyCompleteViewModel<UninstallCompleteViewModel>
	{
		public override void Next(IWizardNavigator navigator)
		{
		}
	}
}
