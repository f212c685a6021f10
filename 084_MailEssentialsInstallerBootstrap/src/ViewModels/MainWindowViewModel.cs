/*
 * Backs the installer's main window, which hosts the wizard panes. It exposes the wizard's
 * sections, rebuilding them on every read, and raises a change for them whenever a
 * LanguageChangedMessage arrives so that their labels switch language. Initialize turns on the
 * exit warning and sets up a second exit command that quits with code 0 and no warning.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using MailEssentials.Installer.Bootstrapper.Commands;
using MailEssentials.Installer.Bootstrapper.Messages;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Ux.ViewModelling;
using MailEssentials.Installer.Bootstrapper.Ux.Messaging;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.ViewModels
{
    public class MainWindowViewModel : ViewModelBase<MainWindowViewModel>, IWizardPaneHost, IInitializable
    {
        private readonly Stack<IWizardPaneModel> _previousPanes = new Stack<IWizardPaneModel>();

        private ReadOnlyObservableCollection<WizardSection> _sections;

        public MainWindowViewModel()
        {
            // LanguageSelectionViewModel sends LanguageChangedMessage only after switching the
            // dictionary, so the re-read of Sections triggered here sees the new language.
            Messenger.RegisterListener<LanguageChangedMessage>(message => OnPropertyChanged(x => x.Sections));
        }

        /// <summary>
        /// Gets/Set the wizard from which this view model was created
        /// </summary>
        public IWizardController Wizard { get; set; }

        /// <summary>
        /// Reading this needs Wizard to be set, or the getter hits a null reference. Launch assigns
        /// Wizard when the model is created.
        /// </summary>
        public ReadOnlyObservableCollection<WizardSection> Sections
        {
            get
            {
                // we need to rebuild this every time, to update the ui labels after a language change.
                _sections = new ReadOnlyObservableCollection<WizardSection>(new ObservableCollection<WizardSection>(Wizard.GetSections()));
                return _sections;
            }
        }

        public void LoadPane(IWizardPaneModel pane)
        {
        }

        public ExitInstallCommand ExitInstallCommand { get; set; }
        public ExitInstallCommand ExitInstallCommandWithoutWarning { get; set; }

        public StartInstallCommand StartInstallCommand { get; set; }

        public NextWizardPaneCommand NextWizardPaneCommand { get; set; }

        public PreviousWizardPaneCommand PreviousWizardPaneCommand { get; set; }

        /// <summary>
        /// Expects ExitInstallCommand to be assigned before it runs, since that command is used
        /// without a null check.
        /// </summary>
        public void Initialize()
        {
            Log.Info("Initializing main window viewmodel");
            ExitInstallCommand.ShowWarning = true;
            
            // The command resolved here exits quietly, with no warning and exit code 0.
            ExitInstallCommandWithoutWarning = Container.Resolve<ExitInstallCommand>();
            ExitInstallCommandWithoutWarning.ShowWarning = false;
            ExitInstallCommandWithoutWarning.ExitCode = 0;

            
            Log.Info("Initializing main window viewmodel ... done");
        }
    }
}
