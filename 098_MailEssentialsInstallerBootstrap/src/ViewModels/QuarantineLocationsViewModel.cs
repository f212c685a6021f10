/*
 * Pane showing the antispam and malware quarantine store paths. Setup loads them from the
 * ANTISPAM_QUARSTORE and MALWARE_QUARSTORE installer variables, and Next leads to the
 * ready-to-install pane.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class QuarantineLocationsViewModel : WizardPaneModel<QuarantineLocationsViewModel>
	{
		public override void Next(IWizardNavigator navigator)
		{
			navigator.NavigateTo<ReadyToInstallViewModel>();
		}

		public string MalwareQuarantinePath
		{
			get;
			set;
		}

		public string AntispamQuarantinePath
		{
			get;
			set;
		}

		public IInstallerCore Installer
		{
			get;
			set;
		}

		public override void Setup()
		{
			// An absent variable leaves its path null, or unchanged if it was already set.
			string antispamQuarantinePath;
			if (this.Installer.TryGetStringVariable("ANTISPAM_QUARSTORE", out antispamQuarantinePath))
			{
				this.AntispamQuarantinePath = antispamQuarantinePath;
			}
			string malwareQuarantinePath;
			if (this.Installer.TryGetStringVariable("MALWARE_QUARSTORE", out malwareQuarantinePath))
			{
				this.MalwareQuarantinePath = malwareQuarantinePath;
			}
		}
	}
}
