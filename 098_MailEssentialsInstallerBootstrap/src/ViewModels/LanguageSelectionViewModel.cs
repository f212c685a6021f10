/*
 * Drives the wizard pane where the installer language is chosen and the license is accepted, and
 * decides which pane comes next. Setup picks the starting language from the BOOTSTRAPPER_LANGUAGE
 * engine variable, then from the UI culture, then from the first list entry, and switches the
 * localization dictionary to it. It auto-accepts the EULA when the stored and current EULA
 * versions match. Choices are written to engine variables as they change and again in Commit. Next
 * routes to the downgrade warning, maintenance or environment discovery pane.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using MailEssentials.Installer.Bootstrapper.Messages;
using MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes;
using MailEssentials.Installer.Bootstrapper.Ux;
using MailEssentials.Installer.Bootstrapper.Ux.Messaging;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Utilities.WPF.Localization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	[PaneOptions(PaneId = "PID_LanguageSelection")]
	public class LanguageSelectionViewModel : WizardPaneModel<LanguageSelectionViewModel>
	{
		#region Fields
		/// <summary>
		/// Null until Setup runs or until the getter first falls back to the first list entry.
		/// </summary>
		private InstallerLanguage _selectedLanguage;
		private bool _agreedToLicense;
		/// <summary>
		/// Set only in Setup, when the stored EULA version equals the current one; Validated then
		/// accepts the pane even if the license box is later cleared.
		/// </summary>
		private bool _eulaAutoAccepted;
		#endregion
		
		#region C'tor

		public LanguageSelectionViewModel()
		{
			// In silent mode no command is created, so ShowLicenseAgreementCommand stays null.
			if (!IsSilent)
			{
				ShowLicenseAgreementCommand = new ActionCommand(() =>
				{
					Navigator.NavigateTo<LicenseAgreementViewModel>();
				});
			}

			BackButtonHidden = true;
		}
		#endregion
		
		#region Properties
		
		public IWizardNavigator Navigator { get; set; }
		public IInstallerCore Installer { get; set; }

		/// <summary>
		/// List of avilable languages. WARNING: using the <see cref="ObservableCollection{T}"/> class is an
		/// obvious mistake as the data is never going to change. However is the current styling about its 
		/// wrapped into an <see cref="ItemsControl"/> and thus requires a collection? to actually generate its item.
		/// </summary>
		public ObservableCollection<InstallerLanguage> Languages => _languages;

		/// <summary>
		/// The default is the first element from the list, of course.
		/// </summary>
		public InstallerLanguage SelectedLanguage
		{
			// Defaults lazily to the first language; after that only Setup or the setter changes
			// the field.
			get
			{
				// Get the default
				if (_selectedLanguage == null)
					_selectedLanguage = _languages.FirstOrDefault();

				return _selectedLanguage;
			}
			set
			{
				_selectedLanguage = value;
				// The dictionary is switched before the change notification, so bound localized
				// text already uses the new culture when listeners react. The value must not be
				// null, because its Culture is read here.
				LocalizationCore.SwitchDictionary(CultureInfo.GetCultureInfo(_selectedLanguage.Culture));

				OnPropertyChanged(x => x.SelectedLanguage);

				// The broadcast message carries the culture code, e.g. "de"; silent runs skip it.
				if (!IsSilent)
				{
					Messenger.Transmit(new LanguageChangedMessage()
					{
						Language = _selectedLanguage.Culture
					});
				}
			}
		}
		
		// ReSharper disable once StringLiteralTypo
		private readonly ObservableCollection<InstallerLanguage> _languages = new ObservableCollection<InstallerLanguage>()
		{
			new InstallerLanguage("en", "english"),
			new InstallerLanguage("de", "german"),
			new InstallerLanguage("es", "spanish"),
			new InstallerLanguage("it", "italian"),
			new InstallerLanguage("ru", "russian"),
			new InstallerLanguage("pl", "polish")
		};

		#endregion

		#region Methods
		public override void Setup()
		{
			Log.Info("LanguageSelectionViewModel::Setup() >>");

			// Always default to the first element
			_selectedLanguage = _languages.FirstOrDefault();

			// First check if we were started with a specific language we should be using. If so use that
			var bootstrapperLanguage = Installer.GetStringVariable("BOOTSTRAPPER_LANGUAGE");
			// The engine variable takes priority when it is set. A value that matches no list
			// entry leaves the selection null at this point, and the fallback below catches it.
			if (!String.IsNullOrEmpty(bootstrapperLanguage))
			{
				Log.Info("Using prefetched value for language");
				_selectedLanguage = _languages.FirstOrDefault(x => x.Culture == bootstrapperLanguage);
			}
			else
			{
				// Otherwise use the current current thread UI culture to set up preselection
				var ci = Thread.CurrentThread.CurrentUICulture;
				// The two-letter code is what matches the list, e.g. culture de-AT gives "de" and
				// selects German. An empty code falls back to the full culture name, which matches
				// only if that name equals a list code.
				var cultureName = ci.TwoLetterISOLanguageName;
				if (String.IsNullOrEmpty(cultureName))
					cultureName = ci.Name;

				Log.Info("Using current UI thread as the language [" + cultureName + "]");
				_selectedLanguage = _languages.FirstOrDefault(x => x.Culture == cultureName);
			}

			// An unmatched culture falls back to the first entry, English. The warning branch is
			// reached only when the list is empty.
			if (_selectedLanguage == null && _languages.Any())
			{
				_selectedLanguage = _languages.FirstOrDefault();
			}
			else if (!_languages.Any())
			{
				Log.Warn("WARNING: Language list is empty");
			}

			// Unlike the SelectedLanguage setter, this path does not send a
			// LanguageChangedMessage.
			if (_selectedLanguage != null)
			{
				LocalizationCore.SwitchDictionary(CultureInfo.GetCultureInfo(_selectedLanguage.Culture));
				OnPropertyChanged(x => x.SelectedLanguage);
			}

			// Check if we have a stored EULA
			var storedVersion = Installer.GetStringVariable("EULA_STORED_VERSION");
			var currentVersion = Installer.GetStringVariable("EULA_CURRENT_VERSION");
			// Both versions must be non-empty and equal, e.g. stored "3" with current "3"
			// auto-accepts, while an empty stored version never does.
			if (!String.IsNullOrEmpty(storedVersion) && storedVersion == currentVersion)
			{
				Log.Info("EULA auto-accepted (stored version '{0}' matches current)", storedVersion);
				_eulaAutoAccepted = true;
				// Setting the property rather than the field also writes Yes to EULA_ACCEPTED and
				// AGREETOLICENSE and raises the change notification.
				AgreedToLicense = true;
				Installer.SetStringVariable("EULA_AUTOACCEPT", "1");
			}

			Log.Info("LanguageSelectionViewModel::Setup() <<");
		}

		public bool EulaAutoAccepted => _eulaAutoAccepted;

		public override bool Validated()
		{
			var accepted = _eulaAutoAccepted || AgreedToLicense;

			// Writes the result to EULA_ACCEPTED on every validation, replacing whatever the
			// AgreedToLicense setter last wrote.
			Installer.SetStringVariable("EULA_ACCEPTED", accepted ? "Yes" : "No");
			return accepted;
		}

		public override void Commit()
		{
			if (_selectedLanguage != null)
			{
				// E.g. German writes "german" to INTERNAL_LANGID and "de" to TRANSFORMID.
				Installer.SetStringVariable("INTERNAL_LANGID", SelectedLanguage.InternalId);
				Installer.SetStringVariable("TRANSFORMID", SelectedLanguage.Culture);
			}

			// Only a true value is written again here; when the box is cleared, the setter has
			// already written No.
			if (AgreedToLicense)
			{
				Installer.SetStringVariable("EULA_ACCEPTED", "Yes");
				Installer.SetStringVariable("AGREETOLICENSE", "Yes");
			}
		}

		public bool AgreedToLicense
		{
			get
			{
				return _agreedToLicense;
			}
			set
			{
				_agreedToLicense = value;

				// Engine variables are updated on every change, not only in Commit, so Installer
				// must be set before this property is assigned.
				Installer.SetStringVariable("EULA_ACCEPTED", value ? "Yes" : "No");
				Installer.SetStringVariable("AGREETOLICENSE", value ? "Yes" : "No");
				OnPropertyChanged(x => x.AgreedToLicense);
			}
		}
		#endregion

		#region Commands
		public override void Next(IWizardNavigator navigator)
		{
			// Downgrade (installed > current): block everything except Exit.
			if (Installer.DetectedBundle != null
				&& Installer.DetectedBundle.Operation == RelatedOperation.Downgrade)
			{
				// NavigateTo returns the new pane's model, which receives the detected installed
				// version; no further routing takes place.
				var downgrade = navigator.NavigateTo<DowngradeWarningViewModel>();
				downgrade.InstalledVersion = Installer.DetectedBundle.DetectedVersion;
				return;
			}

			// If the main packages are already present, treat as existing install.
			var x64 = Installer.Packages["maininstall.x64"];
			var x86 = Installer.Packages["maininstall.x86"];
			// A package entry that is null is logged with the state Unknown.
			Log.Info("maininstall.x64 -> Exist: {0}, State: {1}", x64 != null, x64 != null ? x64.State : PackageState.Unknown);
			Log.Info("maininstall.x86 -> Exist: {0}, State: {1}", x86 != null, x86 != null ? x86.State : PackageState.Unknown);
			// A Present state on either architecture is enough. Absent, Unknown or a null entry on
			// both architectures leads to environment discovery.
			var hasPriorBundle = (x64 != null && x64.State == PackageState.Present)
				|| (x86 != null && x86.State == PackageState.Present);

			if (hasPriorBundle)
			{
				navigator.NavigateTo<MaintenanceViewModel>();
			}
			else
			{
				long discovery;
				// When ENVIRONMENT_DISCOVERY is exactly 1, the discovery pane is opened and its
				// Next is invoked at once. A missing variable or any other value leaves the user
				// on that pane.
				if (Installer.TryGetIntegerVariable("ENVIRONMENT_DISCOVERY", out discovery)
					&& discovery == 1)
				{
					navigator.NavigateTo<EnvironmentDiscoveryViewModel>().Next(navigator);
				}
				else
				{
					navigator.NavigateTo<EnvironmentDiscoveryViewModel>();
				}
			}
		}

		public ICommand ShowLicenseAgreementCommand { get; private set; }
		#endregion
	}

	/// <summary>
	/// Command that runs the given delegate each time Execute is called.
	/// </summary>
	public class ActionCommand : BaseCommand
	{
		private readonly Action _func;

		public ActionCommand(Action func)
		{
			_func = func;
		}

		public override void Execute()
		{
			_func();
		}
	}

	public class InstallerLanguage : NotifyPropertyChangedBase<InstallerLanguage>
	{
		private string _culture;

        public string DisplayName { get; private set; }
        public string NativeName { get; private set; }
		/// <summary>
		/// Setting the culture also refreshes DisplayName and NativeName from CultureInfo, so an
		/// unknown code throws CultureNotFoundException and null throws ArgumentNullException.
		/// </summary>
		public string Culture
		{
			get { return _culture; }
			set
			{
				_culture = value;

				var ci = CultureInfo.GetCultureInfo(_culture);
				DisplayName = ci.DisplayName;
				NativeName = ci.NativeName;
			}
		}

		public Uri ImageUri
		{
			get
			{
				// With no culture, psuedo.png is used; otherwise the image is named after the
				// culture code, e.g. de.png.
				if (String.IsNullOrEmpty(_culture))
					return new Uri("pack://application:,,,/MailEssentials.Installer.Bootstrapper.MainInstall;component/Images/langicons/psuedo.png");

				return new Uri(String.Format("pack://application:,,,/MailEssentials.Installer.Bootstrapper.MainInstall;component/Images/langicons/{0}.png", _culture));
			}
		}

		public System.Windows.Media.Imaging.BitmapSource Image
		{
			get
			{
				var img = new System.Windows.Media.Imaging.BitmapImage();
				img.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				img.BeginInit();
				// The try covers only the URI assignment, so any failure raised later by EndInit
				// reaches the caller.
				try
				{
					img.UriSource = ImageUri;
				}
				catch (Exception)
				{
					var os = new Uri("pack://application:,,,/MailEssentials.Installer.Bootstrapper.MainInstall;component/Images/langicons/psuedo.png");
					img.UriSource = os;
				}
				img.EndInit();

				return img;
			}
		}

		public string InternalId { get; set; }

		public InstallerLanguage()
		{
		}

		public InstallerLanguage(string cultureId, string internalId)
		{
			Culture = cultureId;
			InternalId = internalId;
		}
	}
}
