/*
 * Wizard pane for choosing a user mode. Setup restores a stored USERMODE engine value, or picks a
 * default based on whether Active Directory is present, and uses the Exchange installation to
 * decide which options the view shows. Commit writes the choice back to USERMODE, and Next opens
 * the configuration pane for the chosen mode.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Common;
using MailEssentials.Utilities;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class UserModeSelectionViewModel : WizardPaneModel<UserModeSelectionViewModel>
	{
		#region Private Members
		private UserMode _userModeSelection;
		private bool _localAdOption;
		private bool _showRemoteAdOption;
		private bool _showLandetroDirectoryOption;
		#endregion

		#region Public Members
		public IInstallerCore Installer { get; set; }
		public ITargetEnvironment Target { get; set; }
		#endregion

		#region Overrides
		public override void Setup()
		{
			// The local AD option is shown only when AD is detected, which matches the default
			// chosen below.
			ShowLocalAdOption = Target.IsActiveDirectoryPresent;

			long userMode;
			if (Installer.TryGetIntegerVariable("USERMODE", out userMode))
			{
				// Any stored integer is cast without a range check; a value outside the enum
				// reaches the default branch of Next.
				UserModeSelection = (UserMode)userMode;
			}
			else
			{
				// Choose LocalAd if it's available, otherwise SimpleEmailConfiguration
				UserModeSelection = Target.IsActiveDirectoryPresent ? UserMode.LocalAd : UserMode.SimpleEmailConfiguration;
			}

			// Hide Remote Ad option only if Exchange is present
			// without its management tools.
			if (Target.ExchangeInformation.IsPresent)
			{
				// Exchange with management tools shows both options, Exchange without them hides
				// both, and no Exchange shows both. The Landetro option always mirrors the remote
				// AD option.
				if (Target.ExchangeInformation.InstalledFeatures.HasFlag(ExchangeFeatures.ManagementTools))
				{
					ShowRemoteAdOption = true;
					ShowLandetroDirectoryOption = ShowRemoteAdOption;
				}
				else
				{
					ShowRemoteAdOption = false;
					ShowLandetroDirectoryOption = ShowRemoteAdOption;
				}
			}
			else
			{
				ShowRemoteAdOption = true;
				ShowLandetroDirectoryOption = ShowRemoteAdOption;
			}
		}
		#endregion


		public bool ShowLocalAdOption
		{
			get
			{
				return _localAdOption;
			}
			set
			{
				_localAdOption = value;
				OnPropertyChanged(x => x.ShowLocalAdOption);
			}
		}

		public bool ShowRemoteAdOption
		{
			get
			{
				return _showRemoteAdOption;
			}
			set
			{
				_showRemoteAdOption = value;
				OnPropertyChanged(x => x.ShowRemoteAdOption);
			}
		}

		public bool ShowLandetroDirectoryOption
		{
			get
			{
				return _showLandetroDirectoryOption;
			}
			set
			{
				_showLandetroDirectoryOption = value;
				OnPropertyChanged(x => x.ShowLandetroDirectoryOption);
			}
		}

		public UserMode UserModeSelection
		{
			get
			{
				return _userModeSelection;
			}
			set
			{
				_userModeSelection = value;
				OnPropertyChanged(vm => vm.UserModeSelection);
			}
		}

		public override void Commit()
		{
			// Stored as the enum's numeric value, which Setup casts back when it reads USERMODE.
			Installer.SetIntegerVariable("USERMODE", (long)UserModeSelection);
		}

		public override void Next(IWizardNavigator navigator)
		{
			switch (UserModeSelection)
			{
				case UserMode.RemoteAd:
					navigator.NavigateTo<RemoteAdConfigurationViewModel>();
					break;
				case UserMode.LandetroDirectory:
					navigator.NavigateTo<LandetroDirectoryConfigurationViewModel>();
					break;
				// LocalAd, SimpleEmailConfiguration and any other value all lead to the email
				// configuration pane.
				default:
					navigator.NavigateTo<EmailConfigurationViewModel>();
					break;
			}
		}
	}
}
