/*
 * Pane for choosing between the Migrate and UseDefaults modes. Setup reads from installer
 * variables which products are or were installed and any earlier choice. The view binds to the two
 * Show flags and to MigrationMode. Commit writes the choice to DO_PRODUCTMIGRATION, and Next
 * always leads to user mode selection.
 */
using System.Linq.Expressions;
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class ProductMigrationViewModel : WizardPaneModel<ProductMigrationViewModel>
	{
		private ProductMigrationMode _migrationMode;
		private bool _showMailSecurityMigration;
		private bool _showMailEssentialsMigration;

		public IInstallerCore Installer
		{
			get;
			set;
		}

		public override void Next(IWizardNavigator navigator)
		{
			navigator.NavigateTo<UserModeSelectionViewModel>();
		}

		/// <summary>
		/// Each variable is applied only when present; otherwise the flag stays false and the mode
		/// keeps its default. The fields are set directly, so no change notifications are raised
		/// here.
		/// </summary>
		public override void Setup()
		{
			long msecIsOrWasInstalled;
			if (this.Installer.TryGetIntegerVariable("MSECISORWASINSTALLED", out msecIsOrWasInstalled))
			{
				this._showMailSecurityMigration = (msecIsOrWasInstalled == 1L);
				ProductMigrationViewModel.Log.Info("MailSecurity Migration -> {0}", new object[]
				{
					this._showMailSecurityMigration
				});
			}
			long mesIsOrWasInstalled;
			if (this.Installer.TryGetIntegerVariable("MESISORWASINSTALLED", out mesIsOrWasInstalled))
			{
				this._showMailEssentialsMigration = (mesIsOrWasInstalled == 1L);
				ProductMigrationViewModel.Log.Info("MailEssentials Migration -> {0}", new object[]
				{
					this._showMailEssentialsMigration
				});
			}
			long doProductMigration;
			if (this.Installer.TryGetIntegerVariable("DO_PRODUCTMIGRATION", out doProductMigration))
			{
				// Any value other than 1, such as 0, selects UseDefaults.
				this._migrationMode = ((doProductMigration == 1L) ? ProductMigrationMode.Migrate : ProductMigrationMode.UseDefaults);
				ProductMigrationViewModel.Log.Info("Migration Mode -> {0}", new object[]
				{
					this._migrationMode
				});
			}
		}

		public override void Commit()
		{
			// Writes 1 for Migrate and 0 for UseDefaults; any other mode leaves the variable
			// unchanged.
			switch (this.MigrationMode)
			{
			case ProductMigrationMode.Migrate:
				this.Installer.SetIntegerVariable("DO_PRODUCTMIGRATION", 1L);
				return;
			case ProductMigrationMode.UseDefaults:
				this.Installer.SetIntegerVariable("DO_PRODUCTMIGRATION", 0L);
				return;
			default:
				return;
			}
		}

		public ProductMigrationMode MigrationMode
		{
			get
			{
				return this._migrationMode;
			}
			set
			{
				this._migrationMode = value;
				base.OnPropertyChanged<ProductMigrationMode>((ProductMigrationViewModel x) => x.MigrationMode);
			}
		}

		public bool ShowMailSecurityMigration
		{
			get
			{
				return this._showMailSecurityMigration;
			}
		}

		public bool ShowMailEssentialsMigration
		{
			get
			{
				return this._showMailEssentialsMigration;
			}
		}
	}
}
