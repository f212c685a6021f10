/*
 * Last pane before installing: it enables the install and navigation buttons, decides whether to
 * show an SMTP server warning and hands off to the apply progress pane.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;
using MailEssentials.Installer.Common;
using Microsoft.Win32;
using System;
using System.ServiceProcess;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	[PaneOptions("PID_ReadyToInstall")]
	public class ReadyToInstallViewModel : WizardPaneModel<ReadyToInstallViewModel>
	{
		public ReadyToInstallViewModel()
		{
			base.NavigationButtonsEnabled = true;
			base.InstallButtonEnabled = true;
		}

		public ITargetEnvironment TargetEnvironment
		{
			get;
			set;
		}

		public override void Setup()
		{
		}

		public override void Commit()
		{
		}

		public bool ShowSmtpServerWarning
		{
			get
			{
				// True only when Exchange is absent or is Exchange 2003, and VersionNt is at most
				// 603; both conditions must hold.
				return (!this.TargetEnvironment.ExchangeInformation.IsPresent || this.TargetEnvironment.ExchangeInformation.Version == ExchangeVersion.Exchange2003) && this.TargetEnvironment.VersionNt <= 603;
			}
		}

		public override void Next(IWizardNavigator navigator)
		{
			navigator.NavigateTo<ApplyProgressViewModel>();
		}
	}
}
