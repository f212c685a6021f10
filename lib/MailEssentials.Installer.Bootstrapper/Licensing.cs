using System;
using LANDETRO.Licensing;

namespace MailEssentials.Installer.Bootstrapper
{
	/// <summary>Checks a licence key for a product: evaluation, subscription and its expiry.</summary>
	public interface ILicensingService
	{
		/// <summary>Checks the key; throws when the key is not a valid licence.</summary>
		void Execute(int productId, string licenseKey);
		bool IsEvaluation { get; }
		bool IsSubscribed { get; }
		DateTime SubscriptionExpiry { get; }
	}

	/// <summary>The installer's licence check, through the product's licence library (CheckLicense).</summary>
	public class LicensingService : ILicensingService
	{
		public bool IsEvaluation { get; private set; }
		public bool IsSubscribed { get; private set; }
		public DateTime SubscriptionExpiry { get; private set; }

		public void Execute(int productId, string licenseKey)
		{
			IsEvaluation = false;
			IsSubscribed = false;
			SubscriptionExpiry = DateTime.MinValue;
			using (var check = new CheckLicense((uint)productId, licenseKey, AppDomain.CurrentDomain.BaseDirectory))
			{
				if (!check.IsLicKeyValid)
					throw new InvalidOperationException("The licence key is not valid.");
				IsEvaluation = check.IsEvaluation;
				IsSubscribed = !check.IsEvaluation;
			}
		}
	}

	/// <summary>The running installer's container, for code the container does not create (XAML validation rules).</summary>
	public static class InstallerCore
	{
		public static Utilities.Composition.Container Container { get; internal set; }
	}
}
