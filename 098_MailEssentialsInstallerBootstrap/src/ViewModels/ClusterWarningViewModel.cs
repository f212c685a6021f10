/*
 * Holds the user's acceptance of a cluster warning and, once accepted, picks the next wizard pane
 * from installer variables. Validated returns the acceptance flag, so the pane can move on only
 * after ClusterWarningAccepted has been set true, and that setter also raises change notification
 * for the binding.
 */
using MailEssentials.Installer.Bootstrapper.MainInstall;
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils.Commands;
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public class ClusterWarningViewModel : WizardPaneModel<ClusterWarningViewModel>
    {
        private bool _clusterWarningAccepted;

        public IInstallerCore Installer { get; set; }
        
        public LaunchUrlStringCommand LaunchUrlCommand { get; set; }

        public override bool Validated()
        {
            return _clusterWarningAccepted;
        }

        public bool ClusterWarningAccepted
        {
            get { return _clusterWarningAccepted; }
            set
            {
                _clusterWarningAccepted = value;
                OnPropertyChanged(x => x.ClusterWarningAccepted);
            }
        }

        public bool ShowActiveActiveWarning
        {
            get;
            set;
        }

        public override void Next(IWizardNavigator navigator)
        {
            long migration;
            long showFolderNotify;
            // The quarantine locations pane is chosen only when both variables can be read and
            // both are nonzero. A missing variable or a zero in either one, for example
            // PRODUCTMIGRATION=1 with NOTIFY_QUAR_LOCATIONS=0, falls through to ReadyToInstall.
            if (Installer.TryGetIntegerVariable("PRODUCTMIGRATION", out migration)
                && Installer.TryGetIntegerVariable("NOTIFY_QUAR_LOCATIONS", out showFolderNotify))
            {
                if (migration != 0 && showFolderNotify != 0)
                {
                    navigator.NavigateTo<QuarantineLocationsViewModel>();
                    return;
                }
            }

            navigator.NavigateTo<ReadyToInstallViewModel>();

        }
    }
}
