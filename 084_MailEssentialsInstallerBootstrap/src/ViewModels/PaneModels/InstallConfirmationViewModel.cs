/*
 * Confirmation pane shown before install. It enables navigation and the install button, has
 * nothing to set up or commit, always validates, and moves on to the progress pane.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.ViewModels.PaneModels
{
    [PaneOptions("PID_ReadyToInstall", PaneType.is_Install)]
    public class InstallConfirmationViewModel : WizardPaneModel<InstallConfirmationViewModel>
    {
        /// <summary>
        /// Both buttons are switched on in the constructor, so they are on from the moment the
        /// model is created.
        /// </summary>
        public InstallConfirmationViewModel()
        {
            NavigationButtonsEnabled = true;
            InstallButtonEnabled = true;
        }

        public override void Setup()
        {
        }

        public override void Commit()
        {
        }

        public override bool Validated()
        {
            return true;
        }

        public override void Next(IWizardNavigator navigator)
        {
            navigator.NavigateTo<ApplyProgressViewModel>();
        }
    }
}
