/*
 * A dead-end pane shown when a required Exchange service is not running. Back and Next are
 * disabled and only Finish is available. Next throws InvalidOperationException if it is called
 * anyway.
 */
using System;
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public class ExchangeServiceStoppedViewModel : WizardPaneModel<ExchangeServiceStoppedViewModel>
    {
        public ExchangeServiceStoppedViewModel()
        {
            BackButtonHidden = true;
            BackButtonEnabled = false;
            NextButtonEnabled = false;
            FinishButtonEnabled = true;
        }


        public override void Next(IWizardNavigator navigator)
        {
            throw new InvalidOperationException("Cannot go next if Exchange service are stopped");
        }
    }
}
