/*
 * Backs the installer's language page: it exposes a fixed list of six languages, works out the
 * selected one on first read and switches the localization dictionary to it, and checks the
 * registry to tell whether the running bundle is older than the installed product. Each
 * InstallerLanguage carries its culture code, display names and an icon loaded from the
 * application's resources by culture code. SelectedLanguage and IsDowngrade both read from the
 * bootstrapper engine held by InstallerCore.Instance, so that engine must be set up before either
 * property is read.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using MailEssentials.Installer.UX.Core;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MailEssentials.Utilities.WPF.Localization;
using Microsoft.Win32;
using System.Linq;
using System.Threading;

namespace MailEssentials.Installer.UX.ViewModels
{
    /// <summary>
    /// Installer language selection model
    /// </summary>
    public class LanguageSelectionViewModel: ViewModelBase<LanguageSelectionViewModel>
    {
        #region Languages

        /// <summary>
        /// Order matters: the first entry, en, is the fallback in SelectedLanguage when nothing
        /// else matches. Each constructor call resolves its culture through
        /// CultureInfo.GetCultureInfo and loads an icon, so all of this runs when the view model is
        /// created.
        /// </summary>
        private readonly ObservableCollection<InstallerLanguage> _languages = new ObservableCollection<InstallerLanguage>
                                                                              {
                                                                                  new InstallerLanguage("en", "english"),
                                                                                  new InstallerLanguage("de", "german"),
                                                                                  new InstallerLanguage("es", "spanish"),
                                                                                  new InstallerLanguage("it", "italian"),
                                                                                  new InstallerLanguage("ru", "russian"),
                                                                                  new InstallerLanguage("pl", "polish")
                                                                              };

        #endregion

        /// <summary>
        /// Null until the first read of SelectedLanguage or an assignment; once set, the getter
        /// returns it without detecting, switching dictionaries or notifying again.
        /// </summary>
        private InstallerLanguage _selectedLanguage = null;

        /// <summary>
        /// View title
        /// </summary>
        public override string Title
        {
            get { return "Language Selection"; }
        }

        /// <summary>
        /// Selected installer language
        /// If none selected: prefetched language is used if any. 
        /// Otherwise, the current UI thread language is used.
        /// </summary>
        public InstallerLanguage SelectedLanguage
        {
            get
            {
                InstallerCore.Instance.Engine.Log(LogLevel.Standard, "Reading selected language ...");

                // Cached result: later reads skip detection, the dictionary switch and the change
                // notification.
                if (_selectedLanguage != null)
                {
                    return _selectedLanguage;
                }

                if (InstallerCore.Instance.Engine.StringVariables.Contains("UPGRADE_TRANSFORMID"))
                {
                    InstallerCore.Instance.Engine.Log(LogLevel.Standard, "Using prefetched value for language");
                    var transformName = InstallerCore.Instance.Engine.StringVariables["UPGRADE_TRANSFORMID"];
                    // The variable's value must equal a Culture code exactly (case-sensitive
                    // string equality), for example de; any other value leaves the selection null,
                    // and the default below applies.
                    _selectedLanguage = _languages.FirstOrDefault(x => x.Culture == transformName);
                }
                else
                {
                    CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
                    // Only the language part of the UI culture is compared, so de-AT yields de and
                    // selects German; the full culture name is used only when the two-letter name
                    // is empty.
                    string cultureName = uiCulture.TwoLetterISOLanguageName;
                    if (string.IsNullOrEmpty(cultureName))
                        cultureName = uiCulture.Name;

                    InstallerCore.Instance.Engine.Log(LogLevel.Standard, "Using current UI thread as the language [" + cultureName + "]");
                    _selectedLanguage = _languages.FirstOrDefault(x => x.Culture == cultureName);
                }

                // When neither source matches, for example a UI culture of fr, the first list
                // entry, English, is chosen.
                if (_selectedLanguage == null)
                {
                    if (_languages.Any())
                    {
                        _selectedLanguage = _languages.FirstOrDefault();
                    }
                    else
                    {
                        InstallerCore.Instance.Engine.Log(LogLevel.Standard, "WARNING: Language list is empty");
                    }
                }

                if (_selectedLanguage != null)
                {
                    // Switching here means that merely reading the property applies the resolved
                    // language to the localized UI, and the notification lets bindings pick up the
                    // value that was just resolved.
                    LocalizationCore.SwitchDictionary(CultureInfo.GetCultureInfo(_selectedLanguage.Culture));
                    DoNotifyPropertyChanged(x => SelectedLanguage);
                }

                return _selectedLanguage;
            }
            set
            {
                // An assigned value takes effect at once: its culture's dictionary is loaded and
                // bindings are notified; the value is dereferenced, so it must not be null.
                _selectedLanguage = value;
                LocalizationCore.SwitchDictionary(CultureInfo.GetCultureInfo(_selectedLanguage.Culture));
                DoNotifyPropertyChanged(x => SelectedLanguage);
            }
        }

        /// <summary>
        /// Gets whether an upgrade is downgrade
        /// </summary>
        public bool IsDowngrade
        {
            get
            {
                InstallerCore.Instance.Engine.Log(LogLevel.Standard, "Checking for downgrades ...");
                // The running bundle's version from the WiX engine, compared below with the
                // version the installed product recorded.
                Version bundleVersion = InstallerCore.Instance.Engine.VersionVariables["WixBundleVersion"];
                // The 32-bit registry view is opened explicitly, so the same key is read whether
                // the installer process is 32-bit or 64-bit.
                using(var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using(var mes = localMachine.OpenSubKey("SOFTWARE\\LANDETRO\\MailEssentials"))
                {
                    // No product key means nothing is installed to compare against, so the result
                    // is false.
                    if(mes == null)
                    {
                        InstallerCore.Instance.Engine.Log(LogLevel.Standard, "Not downgrade (MES key not found) ...");
                        return false;
                    }
                    
                    string value = (string) mes.GetValue("Version");
                    if(string.IsNullOrEmpty(value))
                    {
                        InstallerCore.Instance.Engine.Log(LogLevel.Standard, "Not downgrade (Version value not found) ...");
                        return false;
                    }

                    Version installedVersion;
                    // A Version value that does not parse is not treated as a downgrade; it falls
                    // through to the final false, under the same log message as an equal or newer
                    // bundle.
                    if(Version.TryParse(value, out installedVersion))
                    {
                        InstallerCore.Instance.Engine.Log(LogLevel.Standard,
                                                          $"Installed version [{installedVersion}] [bundle: {bundleVersion}]");
                        // Version compares component by component: bundle 10.1.0 against installed
                        // 10.2 compares minor 1 with 2 and returns true; equal versions return
                        // false.
                        if(bundleVersion < installedVersion)
                        {
                            InstallerCore.Instance.Engine.Log(LogLevel.Standard, @"Downgrade (BundleVersion < InstalledVersion) ...");
                            return true;
                        }
                    }

                    InstallerCore.Instance.Engine.Log(LogLevel.Standard, "Not Downgrade (BundleVersion >= InstalledVersion) ...");                    
                    return false;
                }
            }
        }

        /// <summary>
        /// Available installer languages
        /// </summary>
        public ObservableCollection<InstallerLanguage> Languages
        {
            get
            {
                return _languages;
            }
        }     
    }

    /// <summary>
    /// Supported languages for the bootstrapper
    /// </summary>
    public class InstallerLanguage : NotifyPropertyChangedBase<InstallerLanguage>
    {
        private readonly string _internalId;
        private readonly System.Windows.Media.Imaging.BitmapImage _image;
        

        public string DisplayName { get; private set; }
        public string Culture { get; private set; }

        /// <summary>
        /// Construct an installer language info
        /// </summary>
        /// <param name="culture">The culture string</param>
        /// <param name="internalId">Internal id</param>
        public InstallerLanguage(string culture, string internalId)
        {
            _internalId = internalId;
            Culture = culture;
            // GetCultureInfo throws CultureNotFoundException for a name the platform does not
            // know, so every culture code passed here must be valid; NativeName gives the
            // language's own name, e.g. Deutsch for de.
            var cultureInfo = CultureInfo.GetCultureInfo(culture);
            DisplayName = cultureInfo.DisplayName;
            NativeName = cultureInfo.NativeName;

            // The icon's file name is the culture code, so de loads Images/languageicons/de.png
            // from the installer UX assembly's resources.
            _image = new System.Windows.Media.Imaging.BitmapImage(new Uri($"pack://application:,,,/MailEssentials.Installer.UX;component/Images/languageicons/{Culture}.png"));
        }

        public string NativeName { get; private set; }
        
        /// <summary>
        /// Takes the display name from the caller instead of CultureInfo, so the culture code is
        /// not checked here and NativeName stays null.
        /// </summary>
        public InstallerLanguage(string culture, string internalId, string displayName)
        {
            _internalId = internalId;
            Culture = culture;
            DisplayName = displayName;
            _image = new System.Windows.Media.Imaging.BitmapImage(new Uri($"pack://application:,,,/MailEssentials.Installer.UX;component/Images/languageicons/{Culture}.png"));
        }

        /// <summary>
        /// Exposed as BitmapSource, the base type of the BitmapImage held in _image.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource Image
        {
            get
            {
                return _image;
            }
        }
        
        public string InternalId
        {
            get
            {
                return _internalId;
            }
        }        
    }
}
