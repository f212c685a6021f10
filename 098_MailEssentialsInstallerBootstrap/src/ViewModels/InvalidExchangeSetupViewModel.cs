/*
 * An error pane reached from environment discovery when the installed Exchange roles do not meet
 * the requirements. The caller sets Mode after navigating, to tell the view which case applies.
 * Back is hidden and disabled, so Finish is the only way out.
 */
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils.Commands;
using MailEssentials.Installer.Bootstrapper.Ux;
using MailEssentials.Installer.Bootstrapper.Ux.ViewModelling;
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public class InvalidExchangeSetupViewModel : WizardPaneModel<InvalidExchangeSetupViewModel>
    {
        #region public properties

        public InvalidExchangeSetup Mode { get; set; }

        #endregion


        public InvalidExchangeSetupViewModel()
	    {
            BackButtonHidden = true;
            BackButtonEnabled = false;
            FinishButtonEnabled = true;
	    }

        public LaunchUrlStringCommand LaunchUrlCommand { get; set; }
    }

      public class MissingExchangeRequirement : NotifyPropertyChangedBase<MissingExchangeRequirement>
    {

    }
}
