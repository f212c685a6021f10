/*
 * Lets the user choose the installer language from six fixed entries. Choosing one switches the
 * active LocalizationCore dictionary and broadcasts a LanguageChangedMessage, so listeners such as
 * the main window's section list refresh their labels. Commit passes the choice to the installer
 * as the INTERNAL_LANGID and TRANSFORMID variables. InstallerLanguage pairs a culture name with an
 * internal id, the culture's display names and a flag image from this assembly.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using MailEssentials.Installer.Bootstrapper.Messages;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Ux;
using MailEssentials.Installer.Bootstrapper.Ux.Messaging;
using MailEssentials.Utilities.WPF.Localization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.ViewModels.PaneModels
{
    [PaneOptions("PID_Language", PaneType.is_Localization | PaneType.is_Navigation)]
    public class LanguageSelectionViewModel : WizardPaneModel<LanguageSelectionViewModel>
    {
        /// <summary>
        /// These culture names match the dictionaries DictionaryLoader registers, so each entry has
        /// a dictionary to switch to if its resource loaded.
        /// </summary>
        private readonly ObservableCollection<InstallerLanguage> _languages =
            new ObservableCollection<InstallerLanguage>
                {
                    new InstallerLanguage("en", "english"),
                    new InstallerLanguage("de", "german"),
                    new InstallerLanguage("es", "spanish"),
                    new InstallerLanguage("it", "italian"),
                    new InstallerLanguage("ru", "russian"),
                    new InstallerLanguage("pl", "polish"),
                };

        private InstallerLanguage _selectedLanguage;

        public IInstallerCore Installer { get; set; }

        public InstallerLanguage SelectedLanguage
        {
            get
            {
                // Until a language is chosen, the getter looks for the entry whose culture name
                // equals the current LocalizationCore culture. With "de" active it finds the
                // german entry and caches it.
                if (_selectedLanguage == null)
                {
                    CultureInfo culture = LocalizationCore.Instance.Culture;
                    if (culture != null)
                    {
                        _selectedLanguage =
                            _languages.FirstOrDefault(x => x.Culture == culture.Name);
                    }
                }
                // If nothing matches, for example with "fr" active, the field stays null and the
                // first entry, English, is returned without being cached, so the lookup repeats on
                // the next read.
                return _selectedLanguage ?? _languages.FirstOrDefault();
            }

            // value must not be null, since its Culture is read straight away. The dictionary is
            // switched before the change notice and the message go out, so listeners read text in
            // the new language.
            set
            {
                _selectedLanguage = value;
                LocalizationCore.SwitchDictionary(CultureInfo.GetCultureInfo(_selectedLanguage.Culture));
                OnPropertyChanged(x => x.SelectedLanguage);

                Messenger.Transmit(new LanguageChangedMessage { Language = _selectedLanguage.Culture });
            }
        }

        public ObservableCollection<InstallerLanguage> Languages
        {
            get { return _languages; }
        }

        public override void Setup()
        {
        }

        public override void Commit()
        {
            Log.Info("Language Selected: {0} / {1}", SelectedLanguage.Culture, SelectedLanguage.DisplayName);
            // For the german entry this sets INTERNAL_LANGID to "german" and TRANSFORMID to "de".
            Installer.SetStringVariable("INTERNAL_LANGID", SelectedLanguage.InternalId);
            Installer.SetStringVariable("TRANSFORMID", SelectedLanguage.Culture);
        }

        public override bool Validated()
        {
            return true;
        }

        public override void Next(IWizardNavigator navigator)
        {
            navigator.NavigateTo<DestinationFolderViewModel>();
        }
    }

    public class InstallerLanguage : NotifyPropertyChangedBase<InstallerLanguage>
    {
        private readonly string _internalId;
        private readonly System.Windows.Media.Imaging.BitmapImage _image;

        public string DisplayName { get; private set; }
        public string Culture { get; private set; }

        public InstallerLanguage(string culture, string internalId)
        {
            _internalId = internalId;
            Culture = culture;

            // CultureInfo.GetCultureInfo throws for a name the platform does not know, so every
            // culture string passed in must be valid.
            CultureInfo cultureInfo = CultureInfo.GetCultureInfo(culture);
            DisplayName = cultureInfo.DisplayName;
            NativeName = cultureInfo.NativeName;

            var executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // For "de" the image path ends in Images/languageicons/de.png, inside this assembly as
            // named by its full assembly name.
            _image =
                new System.Windows.Media.Imaging.BitmapImage(
                    new System.Uri(
                        string.Format(
                            @"pack://application:,,,/{1};component/Images/languageicons/{0}.png", Culture, executingAssembly.FullName
                        )));
        }

        public string NativeName { get; private set; }

        /// <summary>
        /// This overload uses the display name as given and leaves NativeName unset.
        /// </summary>
        public InstallerLanguage(string culture, string internalId, string displayName)
        {
            _internalId = internalId;
            Culture = culture;
            DisplayName = displayName;

            var executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
           _image =
                new System.Windows.Media.Imaging.BitmapImage(
                    new System.Uri(
                        string.Format(
                            @"pack://application:,,,/{1};component/Images/languageicons/{0}.png", Culture, executingAssembly.FullName
                        )));
        }

        public System.Windows.Media.Imaging.BitmapSource Image
        {
            get { return _image; }
        }

        public string InternalId
        {
            get { return _internalId; }
        }
    }
}
