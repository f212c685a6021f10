/*
 * Pane reporting that a newer build exists. Setup copies the build id and knowledge-base link from
 * the NEWER_BUILD_ID and NEWER_BUILD_KB installer variables, and Next continues to the license
 * pane or the email configuration pane.
 */
using MailEssentials.Installer.Bootstrapper;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils.Commands;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class NewBuildDetectedViewModel : WizardPaneModel<NewBuildDetectedViewModel>
	{
		public long LatestBuildId
		{
			get;
			set;
		}

		public string LatestBuildKbUrl
		{
			get;
			set;
		}

		public LaunchUrlStringCommand LaunchUrlCommand
		{
			get;
			set;
		}

		public IInstallerCore Installer
		{
			get;
			set;
		}

		/// <summary>
		/// An absent variable leaves the matching property at its default, 0 or null.
		/// </summary>
		public override void Setup()
		{
			long latestBuildId;
			if (this.Installer.TryGetIntegerVariable("NEWER_BUILD_ID", out latestBuildId))
			{
				this.LatestBuildId = latestBuildId;
			}
			string latestBuildKbUrl;
			if (this.Installer.TryGetStringVariable("NEWER_BUILD_KB", out latestBuildKbUrl))
			{
				this.LatestBuildKbUrl = latestBuildKbUrl;
			}
		}

		public bool NoUrlWarning
		{
			get
			{
				// True when no link was supplied, including an empty or whitespace value.
				return string.IsNullOrWhiteSpace(LatestBuildKbUrl);
			}
		}

		public override void Next(IWizardNavigator navigator)
		{
			long isMajorUpgrade;
			// A major upgrade goes to licensing even if ISUPGRADE is also 1; only a plain upgrade
			// skips the license pane.
			if (this.Installer.TryGetIntegerVariable("ISMAJORUPGRADE", out isMajorUpgrade) && isMajorUpgrade == 1L)
			{
				navigator.NavigateTo<LicenseKeyViewModel>();
				return;
			}
			long isUpgrade;
			if (this.Installer.TryGetIntegerVariable("ISUPGRADE", out isUpgrade) && isUpgrade == 1L)
			{
				navigator.NavigateTo<EmailConfigurationViewModel>();
				return;
			}
			navigator.NavigateTo<LicenseKeyViewModel>();
			return;
		}
	}
}
