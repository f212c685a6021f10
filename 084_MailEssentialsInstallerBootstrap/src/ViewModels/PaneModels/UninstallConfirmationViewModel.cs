/*
 * Confirms an uninstall. The uninstall button is on and the navigation buttons are off, and Next
 * goes straight to the same progress pane the install flow uses.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.ViewModels.PaneModels
{
    [PaneOptions("PID_Uninstall", PaneType.is_Install | PaneType.is_Header | PaneType.is_Localization | PaneType.is_Navigation)]
    public class UninstallConfirmationViewModel : WizardPaneModel<UninstallConfirmationViewModel>
    {
        public UninstallConfirmationViewModel()
        {
            UninstallButtonEnabled = true;
            NavigationButtonsEnabled = false;
        }

        public override void Next(IWizardNavigator navigator)
        {
            navigator.NavigateTo<ApplyProgressViewModel>();
        }
    }
}
