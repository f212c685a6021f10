/*
 * Completion pane for a cancelled setup, with a command the view can bind to open the failure
 * logs.
 */
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils.Commands;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class SetupCancelledViewModel : ApplyCompleteViewModel<SetupCancelledViewModel>
	{
		public LaunchFailureLogsCommand LaunchFailureLog
		{
			get;
			set;
		}
	}
}
