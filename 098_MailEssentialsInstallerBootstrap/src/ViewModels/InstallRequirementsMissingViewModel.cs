/*
 * Lists the dependencies that discovery found missing and lets the user only finish the wizard.
 * Setup wraps each entry of Dependencies.MissingDependencies in a
 * MissingInstallRequirementViewModel that carries the shared LaunchUrlStringCommand. The items go
 * into an observable collection that the view binds through MissingRequirements. Each item
 * resolves its display text from the current localization dictionary and falls back to the raw
 * dependency ID.
 */
using System.Collections.ObjectModel;
using MailEssentials.Installer.Bootstrapper.Ux.ViewModelling;
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils.Commands;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Utilities.WPF.Localization;
using System.Linq;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public class InstallRequirementsMissingViewModel : WizardPaneModel<InstallRequirementsMissingViewModel>
    {
        public Dependencies.Contracts.IProductDependencies Dependencies { get; set; }
        public LaunchUrlStringCommand LaunchUrlCommand { get; set; }

          
        #region private

        /// <summary>
        /// Read-only and exposed directly, so bindings see the items added in Setup through the
        /// collection's change notifications.
        /// </summary>
        readonly ObservableCollection<MissingInstallRequirementViewModel> _missingRequirements
            = new ObservableCollection<MissingInstallRequirementViewModel>();

        #endregion

        #region public
        public InstallRequirementsMissingViewModel()
        {
            FinishButtonEnabled = true;
            NextButtonEnabled = false;
            NextButtonHidden = true;
        }

        /// <summary>
        /// Adds every missing dependency, installable or not, to the existing collection. A null
        /// LaunchUrlCommand is only logged, and the null is still handed to every item.
        /// </summary>
        public override void Setup()
        {
            if (LaunchUrlCommand == null)
            {
                Log.Info("LaunchUrlCommand: null");
            }

            // Select is lazy: the item view models are built only as the foreach below enumerates
            // it.
            var mmissingDeps = Dependencies.MissingDependencies.Select(r => new MissingInstallRequirementViewModel(r, LaunchUrlCommand));
  
            

            foreach (var item in mmissingDeps)
            {
                _missingRequirements.Add(item);
            }
        }

        #endregion
        
        #region interface

        public ObservableCollection<MissingInstallRequirementViewModel> MissingRequirements { get { return _missingRequirements; } }

        #endregion

        //if we are here screw the next button
        public override void Next(IWizardNavigator navigator)
        {

        }
    }

    /// <summary>
    /// Wraps one ProductDependency for display. Id, MoreInformationLink and HasMoreInfo read
    /// straight through to the dependency, while the display text is localized once at
    /// construction.
    /// </summary>
    public class MissingInstallRequirementViewModel : ViewModelBase<MissingInstallRequirementViewModel>
    {
        #region members

        readonly Dependencies.Cfg.Model.ProductDependency _dependency;
        string _displayText;

        #endregion
        #region ctor

        public MissingInstallRequirementViewModel(Dependencies.Cfg.Model.ProductDependency dependency, LaunchUrlStringCommand launchUrlCommand)
        {
            _dependency = dependency;
            LaunchUrlCommand = launchUrlCommand;
            // Translates with "missingdependency" and the ID. A null or empty result falls back to
            // the ID itself, so an untranslated dependency still shows a label.
            var localizationDictionary = LocalizationCore.GetCurrentDictionary();
            var displayName = localizationDictionary.Translate("missingdependency", Id);
            if (string.IsNullOrEmpty(displayName))
            {
                displayName = Id;
            }
            _displayText = displayName;

        }

        #endregion
    
        #region public

        public string Id { get { return _dependency.Id; } }

        /// <summary>
        /// The setter raises a change notification, so text replaced after construction updates the
        /// view; the constructor writes the field directly without notifying.
        /// </summary>
        public string DisplayText
        {
            get { return _displayText; }
            set
            {
                _displayText = value;
                OnPropertyChanged(x => x.DisplayText);
            }
        }

        public System.Uri MoreInformationLink
        {
            get { return _dependency.MoreInformationLink; }
        }

        public bool HasMoreInfo
        {
            get { return _dependency.HasMoreInfo; }
        }

        public System.Windows.Input.ICommand Resolve { get; private set; }

        public LaunchUrlStringCommand LaunchUrlCommand { get; private set; }
        #endregion
    }
}
