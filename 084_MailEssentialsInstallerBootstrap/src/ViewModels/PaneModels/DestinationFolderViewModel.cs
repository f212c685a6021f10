/*
 * Lets the user pick the install folder. Setup reads the INSTALLDIR variable, passes it through
 * the installer's FormatString and shows the result. Commit writes the chosen folder back to
 * INSTALLDIR. The pane counts as valid only while the folder is not empty.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;
using MailEssentials.Logger;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.ViewModels.PaneModels
{
    [PaneOptions("PID_Options", PaneType.is_Control | PaneType.is_Navigation)]
    public class DestinationFolderViewModel : WizardPaneModel<DestinationFolderViewModel>, IDestinationFolderViewModel
    {
        private string _destinationFolder;
    
        private static readonly ILogger Log = LogManager.GetLogger("DestinationFolder");

        public IInstallerCore Installer { get; set; }

        public string DestinationFolder
        {
            get { return _destinationFolder; }
            // Every assignment, including the one in Setup, raises the property change and then
            // notifies the wizard controller, so the wizard hears of each edit.
            set
            {
                _destinationFolder = value;
                OnPropertyChanged(x => x.DestinationFolder);
                WizardController.NotifyPaneChange();
            }
        }

        public override void Setup()
        {
            Log.Info("Setting up ... ", DestinationFolder);
            string prevInstallDir = Installer.GetStringVariable("INSTALLDIR");
            DestinationFolder = Installer.FormatString(prevInstallDir);
        }

        public override void Commit()
        {
            Log.Info("Committing destination folder [{0}]", DestinationFolder);
            Installer.SetStringVariable("INSTALLDIR", DestinationFolder);
        }

        public override bool Validated()
        {
            // Null and "" fail. Text made only of spaces passes, because only emptiness is
            // checked.
            if (string.IsNullOrEmpty(DestinationFolder))
                return false;
            return true;
        }

        public override void Next(IWizardNavigator navigator)
        {
            navigator.NavigateTo<InstallConfirmationViewModel>();
        }
    }
}
