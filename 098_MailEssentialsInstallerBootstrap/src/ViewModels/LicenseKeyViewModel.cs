/*
 * Wizard pane that takes a license key, checks it with the licensing service resolved from the
 * container, and shows a colored status message for the result. Setup seeds the key from the
 * command-line argument or the SERIAL_NUMBER variable. Each assignment to LicenseKey trims the
 * key, marks it invalid and then revalidates it, so LicenseKeyValid always matches the current
 * text. Commit writes the key back, and Next picks the following pane from the upgrade and
 * migration variables.
 */
using MailEssentials.Installer.Bootstrapper.MainInstall.Properties;
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils;
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils.Commands;
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils.ValidationRules;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class LicenseKeyViewModel : WizardPaneModel<LicenseKeyViewModel>
	{
		private readonly ObservableCollection<string> _enabledFeatures = new ObservableCollection<string>();
		/// <summary>
		/// Status shown under the key box; the attributes on its enum member supply the message and
		/// the color.
		/// </summary>
		private LicenseKeyViewModel.NotificationStatus _currentNotificationStatus;

		/// <summary>
		/// Product identifier passed to the licensing service on every check.
		/// </summary>
		private readonly int ProductId = 91;

		public IInstallerCore Installer
		{
			get;
			set;
		}

		public KeyValuePair<string, string>[] AvailableLicenses
		{
			get
			{
				return this._availableLicenses;
			}
			set
			{
				this._availableLicenses = value;
				base.OnPropertyChanged<KeyValuePair<string, string>[]>((LicenseKeyViewModel x) => x.AvailableLicenses);
			}
		}

		public LicenseKeyViewModel.NotificationStatus CurrentNotificationStatus
		{
			get
			{
				return this._currentNotificationStatus;
			}
			set
			{
				// Only the derived color and message are announced, so bindings to
				// CurrentNotificationStatus itself get no change notice.
				this._currentNotificationStatus = value;
				base.OnPropertyChanged<string>((LicenseKeyViewModel x) => x.CurrentNotificationColor);
				base.OnPropertyChanged<string>((LicenseKeyViewModel x) => x.CurrentNotificationMessage);
			}
		}

		public string CurrentNotificationColor
		{
			get
			{
				string result = "black";
				// Looks the enum member up by name; a value that is not a named member gives null
				// and stays black. Example: None has no ColorInfo and shows black, while
				// LicenseKeyValid shows green.
				FieldInfo @field = this._currentNotificationStatus.GetType().GetField(this._currentNotificationStatus.ToString());
				if (@field != null)
				{
					ColorInfoAttribute[] array = (ColorInfoAttribute[])@field.GetCustomAttributes(typeof(ColorInfoAttribute), false);
					if (array.Length == 0 || string.IsNullOrEmpty(array[0].Color))
					{
						return result;
					}
					result = array[0].Color;
				}
				return result;
			}
		}

		public string CurrentNotificationMessage
		{
			get
			{
				FieldInfo @field = this._currentNotificationStatus.GetType().GetField(this._currentNotificationStatus.ToString());
				if (@field != null)
				{
					DescriptionAttribute[] array = (DescriptionAttribute[])@field.GetCustomAttributes(typeof(DescriptionAttribute), false);
					// A missing or blank description yields a single space rather than an empty
					// string.
					if (array.Length == 0 || string.IsNullOrWhiteSpace(array[0].Description))
					{
						return " ";
					}
					return array[0].Description;
				}
				return " ";
			}
		}

		public bool IsMajorUpgrade
		{
			get
			{
				return this._isMajorUpgrade;
			}
		}

		public LicenseKeyValidationRule LicenseKeyValidation
		{
			get;
			set;
		}

		public string LicenseKey
		{
			get
			{
				return this._licenseKey;
			}
			set
			{
				// Trim needs a non-null value; a key padded with spaces is stored and committed
				// without them.
				this._licenseKey = value.Trim();
				base.OnPropertyChanged<string>((LicenseKeyViewModel x) => x.LicenseKey);
				// Marks the key invalid and announces that before validating, so the previous
				// result does not stand while the new text is checked.
				this._licenseKeyValid = false;
				this.CurrentNotificationStatus = LicenseKeyViewModel.NotificationStatus.LicenseKeyInvalid;
				base.OnPropertyChanged<bool>((LicenseKeyViewModel x) => x.LicenseKeyValid);
				// Revalidates synchronously on every change; the return value is ignored because
				// the method updates the fields and notifications itself.
				this.ValidateLicenseKey();
			}
		}

		public ObservableCollection<string> EnabledFeatures
		{
			get
			{
				return this._enabledFeatures;
			}
		}

		public bool LicenseKeyValid
		{
			get
			{
				return this._licenseKeyValid;
			}
		}

		public bool LicenseKeyInvalid
		{
			get
			{
				return !this._licenseKeyValid;
			}
		}

		/// <summary>
		/// Starts with an empty array so bindings see no null until a caller assigns one.
		/// </summary>
		public LicenseKeyViewModel()
		{
			this._availableLicenses = new KeyValuePair<string, string>[0];
		}

		public override void Commit()
		{
			// Stores the trimmed key in the SERIAL_NUMBER variable that Setup reads back.
			this.Installer.SetStringVariable("SERIAL_NUMBER", this._licenseKey);
		}

		public LaunchUrlStringCommand LaunchUrlCommand
		{
			get;
			set;
		}

		/// <summary>
		/// Empty or whitespace fails without contacting the service, and the literal word
		/// evaluation in any case is refused. A key the service reports as evaluation passes, and a
		/// full key passes only while SubscriptionExpiry is not earlier than the local time. Any
		/// exception counts as invalid and is logged. The method ends by raising both validity
		/// properties and setting a matching notification.
		/// </summary>
		private bool ValidateLicenseKey()
		{
			if (string.IsNullOrWhiteSpace(this._licenseKey))
			{
				this._licenseKeyValid = false;
			}
			else
			{
				ILicensingService service = base.Container.Resolve<ILicensingService>();
				try
				{
					LicenseKeyViewModel.Log.Info("Validating license key [{0}]", new object[]
					{
						this._licenseKey
					});
					if ("evaluation".Equals(this._licenseKey, StringComparison.OrdinalIgnoreCase))
					{
						this._licenseKeyValid = false;
					}
					else
					{
						service.Execute(this.ProductId, this._licenseKey);
						if (service.IsEvaluation)
						{
							LicenseKeyViewModel.Log.Info("Licensing key is evaluation");
							this._licenseKeyValid = true;
						}
						else
						{
							LicenseKeyViewModel.Log.Info("Licensing key is full [subscribed: {0}, expiry: {1}]", new object[]
							{
								service.IsSubscribed,
								service.SubscriptionExpiry
							});
							// Example: an expiry of noon today passes when checked at 11:00 and
							// fails when checked at 12:01.
							this._licenseKeyValid = (service.SubscriptionExpiry >= DateTime.Now);
						}
					}
				}
				catch (Exception e)
				{
					this._licenseKeyValid = false;
					LicenseKeyViewModel.Log.Error("Exception while evaluating license key: {0}", new object[]
					{
						e
					});
				}
			}
			base.OnPropertyChanged<bool>((LicenseKeyViewModel x) => x.LicenseKeyValid);
			base.OnPropertyChanged<bool>((LicenseKeyViewModel x) => x.LicenseKeyInvalid);
			this.CurrentNotificationStatus = (this._licenseKeyValid ? LicenseKeyViewModel.NotificationStatus.LicenseKeyValid : LicenseKeyViewModel.NotificationStatus.LicenseKeyInvalid);
			return this._licenseKeyValid;
		}

		/// <summary>
		/// Applies the same rules to any key but changes no fields and raises no notifications. It
		/// does not trim, and it rejects only null or empty, so a whitespace-only key still reaches
		/// the service.
		/// </summary>
		public bool ValidateLicenseKey(string licenseKey)
		{
			bool flag = false;
			if (string.IsNullOrEmpty(licenseKey))
			{
				flag = false;
			}
			else
			{
				ILicensingService service = base.Container.Resolve<ILicensingService>();
				try
				{
					LicenseKeyViewModel.Log.Info("Validating license key check [{0}]", new object[]
					{
						licenseKey
					});
					if ("evaluation".Equals(licenseKey, StringComparison.OrdinalIgnoreCase))
					{
						flag = false;
					}
					else
					{
						service.Execute(this.ProductId, licenseKey);
						if (service.IsEvaluation)
						{
							LicenseKeyViewModel.Log.Info("Licensing key check is evaluation");
							flag = true;
						}
						else
						{
							LicenseKeyViewModel.Log.Info("Licensing key check is full [subscribed: {0}, expiry: {1}]", new object[]
							{
								service.IsSubscribed,
								service.SubscriptionExpiry
							});
							flag = (service.SubscriptionExpiry >= DateTime.Now);
						}
					}
				}
				catch (Exception e)
				{
					flag = false;
					LicenseKeyViewModel.Log.Error("Exception while evaluating license key check: {0}", new object[]
					{
						e
					});
				}
			}
			return flag;
		}

		/// <summary>
		/// The command-line key takes precedence; otherwise a saved SERIAL_NUMBER is reused.
		/// Assigning through LicenseKey runs validation. If neither exists, the key stays null and
		/// the pane stays invalid.
		/// </summary>
		public override void Setup()
		{
			if (!string.IsNullOrEmpty(this.Installer.LicenseKeyArg))
			{
				this.LicenseKey = this.Installer.LicenseKeyArg;
			}
			else
			{
				string licenseKey;
				if (this.Installer.TryGetStringVariable("SERIAL_NUMBER", out licenseKey))
				{
					this.LicenseKey = licenseKey;
				}
			}
			// Only the value 1 counts as a major upgrade.
			this._isMajorUpgrade = (this.Installer.GetIntegerVariable("ISMAJORUPGRADE") == 1L);
		}

		public override bool Validated()
		{
			return this._licenseKeyValid;
		}

		public override void Next(IWizardNavigator navigator)
		{
			// In silent mode nobody can correct the key, so an invalid key ends the run on the
			// failure pane.
			if (base.IsSilent && this.LicenseKeyInvalid)
			{
				LicenseKeyViewModel.Log.Error("License key is invalid. Exiting installer");
				navigator.NavigateTo<SetupFailedViewModel>();
				return;
			}
			bool flag = this.Installer.GetIntegerVariable("ISUPGRADE") == 1L;
			bool flag2 = this.Installer.GetIntegerVariable("ISMAJORUPGRADE") == 1L;
			bool flag3 = this.Installer.GetIntegerVariable("PRODUCTMIGRATION") == 1L;
			// Major upgrade is checked before migration, so it goes to email configuration even
			// when PRODUCTMIGRATION is also 1.
			if (flag2)
			{
				navigator.NavigateTo<EmailConfigurationViewModel>();
				return;
			}
			if (flag3)
			{
				navigator.NavigateTo<ProductMigrationViewModel>();
				return;
			}
			navigator.NavigateTo<UserModeSelectionViewModel>();
		}

		private KeyValuePair<string, string>[] _availableLicenses;
		private string _licenseKey;
		private bool _licenseKeyValid;
		private bool _isMajorUpgrade;

		public enum NotificationStatus
		{
			[LocalizedDescription(" ", typeof(Resource))]
			None,
			[LocalizedDescription("LicenseKeyValid", typeof(Resource))]
			[ColorInfo("green")]
			LicenseKeyValid,
			[ColorInfo("red")]
			[LocalizedDescription("LicenseKeyInvalid", typeof(Resource))]
			LicenseKeyInvalid,
			[ColorInfo("red")]
			[LocalizedDescription("LANDETROAccountCredentialsInvalid", typeof(Resource))]
			LANDETROAccountCredentialsInvalid,
			[ColorInfo("red")]
			[LocalizedDescription("InvalidUsernameOrPassword", typeof(Resource))]
			InvalidUsernameOrPassword,
			[ColorInfo("red")]
			[LocalizedDescription("FailureRegisterClientID", typeof(Resource))]
			FailureRegisterClientID,
			[ColorInfo("red")]
			[LocalizedDescription("FailureListLicenseKeys", typeof(Resource))]
			FailureListLicenseKeys,
			[ColorInfo("red")]
			[LocalizedDescription("FailureUpgradeLANDETROKeyToV21", typeof(Resource))]
			FailureUpgradeLANDETROKeyToV21,
			[LocalizedDescription("GenericError", typeof(Resource))]
			[ColorInfo("red")]
			GenericError
		}
	}
}
