/*
 * Pane for a cancelled setup: the standard complete pane model plus a LaunchFailureLog command the
 * view can use to open the bundle log.
 */
using MailEssentials.Installer.Bootstrapper.Bayesian.Utils.Commands;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.ViewModels.PaneModels
{
    public class SetupCancelledViewModel : ApplyCompleteViewModel<SetupCancelledViewModel>
    {
        public LaunchFailureLogsCommand LaunchFailureLog { get; set; }
    }
}
