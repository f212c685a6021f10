/*
 * Backs the wizard pane where the install folder is chosen. Setup seeds DestinationFolder from the
 * installer's INSTALLDIR variable, or from a default under Program Files. Every assignment to
 * DestinationFolder re-runs ValidatePath, which drives ShowInvalidPathWarning. Validated applies
 * the same rule before the wizard moves on, Commit writes the folder back to INSTALLDIR, and Next
 * picks the following pane from installer integer variables.
 */
using MailEssentials.Installer.Bootstrapper.Ux.ViewModelling;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;
using System;
using System.IO;
using System.Linq;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public class DestinationFolderViewModel : WizardPaneModel<DestinationFolderViewModel>, IDestinationFolderViewModel
    {
        private string _destinationFolder;
        private bool _showInvalidPathWarning;

        public IInstallerCore Installer { get; set; }

        public string DestinationFolder
        {
            get
            {
                return _destinationFolder;
            }

            set
            {
                _destinationFolder = value;
                // The warning flag is recomputed before the folder's change notification is
                // raised, so a bound view sees both values agree. An empty string also shows the
                // warning, because DirectoryInfo throws on it and the catch returns false.
                ShowInvalidPathWarning = !ValidatePath(_destinationFolder);
                this.OnPropertyChanged(x => x.DestinationFolder);
            }
        }

        public bool ShowInvalidPathWarning
        {
            get
            {
                return _showInvalidPathWarning;
            }

            set
            {
                _showInvalidPathWarning = value;
                this.OnPropertyChanged(x => x.ShowInvalidPathWarning);
            }
        }

        /// <summary>
        /// A path is valid when it has no character above 255, does not name an existing file, and
        /// has an existing root. The folder itself need not exist. Any exception from a malformed
        /// path counts as invalid.
        /// </summary>
        private static bool ValidatePath(string path)
        {
            //  Look through the path string and ensure no invalid path character is present. 
            //  The boundary is from 0 - 255 since path string can only contain characters in this range.
            if (path.Any(ch => ch > 255))
            {
                return false;
            }

            DirectoryInfo installFolder;

            try
            {
                installFolder = new DirectoryInfo(path);

                if (File.Exists(installFolder.FullName))
                {
                    // If a file exists at the path always give the warning
                    return false;
                }

                // Only the root is checked, so D:\New\Folder passes when drive D: exists even
                // though neither folder does yet.
                DirectoryInfo root = installFolder.Root;

                if (!root.Exists)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public override bool Validated()
        {
            // Null or empty is rejected here, before ValidatePath runs.
            if (string.IsNullOrEmpty(_destinationFolder))
            {
                return false;
            }

            if (!ValidatePath(_destinationFolder))
            {
                return false;
            }

            return true;
        }

        public override void Setup()
        {
            string programFilesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string defaultDestinationDirectory = Path.Combine(programFilesDirectory, @"LANDETRO\MailEssentials");

            // A non-blank INSTALLDIR wins. A missing or whitespace-only value, or any exception
            // while reading it, falls back to ProgramFiles combined with the fixed subfolder.
            try
            {
                string existingInstallDirectory = Installer.GetStringVariable("INSTALLDIR");
                if (string.IsNullOrWhiteSpace(existingInstallDirectory))
                {
                    DestinationFolder = defaultDestinationDirectory;
                }
                else
                {
                    DestinationFolder = existingInstallDirectory;
                }
            }
            catch (Exception)
            {
                DestinationFolder = defaultDestinationDirectory;
            }
        }

        public override void Commit()
        {
            // The value is stored exactly as entered, without trimming.
            Installer.SetStringVariable("INSTALLDIR", DestinationFolder);
        }

        public override void Next(IWizardNavigator navigator)
        {
            long isCluster;
            long isProductMigration;
            long notifyQuarantineLocations;

            // A CLUSTER value of 1 takes priority. Otherwise the quarantine pane needs both
            // PRODUCTMIGRATION and NOTIFY_QUAR_LOCATIONS readable and non-zero. If either read
            // fails, navigation goes to ReadyToInstallViewModel.
            if ( Installer.TryGetIntegerVariable("CLUSTER", out isCluster )
                && isCluster == 1)
            {
                navigator.NavigateTo<ClusterWarningViewModel>();
            }
            else if (Installer.TryGetIntegerVariable("PRODUCTMIGRATION", out isProductMigration)
                && Installer.TryGetIntegerVariable("NOTIFY_QUAR_LOCATIONS", out notifyQuarantineLocations)
                && isProductMigration != 0
                && notifyQuarantineLocations != 0)
            {
                navigator.NavigateTo<QuarantineLocationsViewModel>();
            }
            else
            {
                navigator.NavigateTo<ReadyToInstallViewModel>();
            }
        }
    }
}
