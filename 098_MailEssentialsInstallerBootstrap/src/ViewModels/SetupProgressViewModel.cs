/*
 * Progress pane for the apply phase. It exposes whether the planned action is install or
 * uninstall, plus the current package name and progress, for binding. Next goes to the completion
 * pane.
 */
using System.Linq.Expressions;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class SetupProgressViewModel : ApplyProgressViewModel<SetupProgressViewModel>
	{
		public IInstallerCore Installer
		{
			get;
			set;
		}

		public override void Next(IWizardNavigator navigator)
		{
			navigator.NavigateTo<ApplyCompleteViewModel>();
		}

		public bool IsInstalling
		{
			get
			{
				// Both flags are false for any other planned action, such as repair.
				return this.Installer.PlannedAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Install;
			}
		}

		public bool IsUninstalling
		{
			get
			{
				return this.Installer.PlannedAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall;
			}
		}

		/// <summary>
		/// Setting Package or PackageProgress raises its own change notification so the view
		/// updates.
		/// </summary>
		public int PackageProgress
		{
			get
			{
				return this._packageProgress;
			}
			set
			{
				this._packageProgress = value;
				base.OnPropertyChanged<int>((SetupProgressViewModel x) => x.PackageProgress);
			}
		}

		public string Package
		{
			get
			{
				return this._package;
			}
			set
			{
				this._package = value;
				base.OnPropertyChanged<string>((SetupProgressViewModel x) => x.Package);
			}
		}

		private int _packageProgress;

		private string _package;
	}
}
