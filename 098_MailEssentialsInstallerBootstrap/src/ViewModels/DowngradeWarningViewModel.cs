/*
 * Wizard pane carrying an InstalledVersion value. Setup hides and disables Back and enables
 * Finish, and Next does nothing, so this pane never advances through Next.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public class DowngradeWarningViewModel  : WizardPaneModel<DowngradeWarningViewModel>
    {
        public System.Version InstalledVersion { get; set; }

        public override void Setup()
        {
            BackButtonHidden = true;
            BackButtonEnabled = false;
            FinishButtonEnabled = true;
        }

        public override void Next(IWizardNavigator navigator)
        {

        }
    }
}
