/*
 * A license agreement pane: Next is disabled from construction and hidden in Setup, while Back
 * stays enabled. Next itself does nothing, so the pane offers no forward move through its own
 * handler.
 */
using System.Windows;
using MailEssentials.Installer.Bootstrapper.Ux.ViewModelling;
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils;
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils.Commands;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;


namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    [PaneOptions("PID_LicenseAgreement")]
    public class LicenseAgreementViewModel : WizardPaneModel<LicenseAgreementViewModel>
    {
        public LicenseAgreementViewModel()
        {
            BackButtonEnabled = true;
            NextButtonEnabled = false;
        }

        public override void Next(IWizardNavigator navigator)
        {

        }

        public override void Setup()
        {
            NextButtonHidden = true;
        }
    }
}
