using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using MEC.Configuration.Base;
using MEC.RegCountRemoting;

namespace MEC.Configuration
{
	/// <summary>
	/// Licence properties as the licence component (Regcount over the licensing library) reports
	/// them, and the list of third-party components shipped with the product.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string A_ThirdPartyLicensesFile = "ThirdPartyLicenses.xml";

		public T GetLicenseProperty<T>(LicenseProperty property)
		{
			object value;
			using (Regcount rc = new Regcount())
			{
				int daysLeft;
				switch (property)
				{
					case LicenseProperty.CurrentUsers: value = rc.LastCountedUsers; break;
					case LicenseProperty.LastCountedTime: value = rc.LastCountedTime; break;
					case LicenseProperty.EvaluationPeriod: value = rc.EvaluationPeriod; break;
					case LicenseProperty.EvaluationDaysLeft: rc.EvalExpiredNotification(out daysLeft); value = daysLeft; break;
					case LicenseProperty.InstallDateTime: value = rc.InstallTime; break;
					case LicenseProperty.IsAboveUserLimit: value = rc.IsAboveUserLimit; break;
					case LicenseProperty.IsEvaluation: value = rc.IsEvaluation; break;
					case LicenseProperty.IsEvaluationExpired: value = rc.IsEvalExpired; break;
					case LicenseProperty.IsGracePeriodExpired: value = rc.IsGracePeriodExpired; break;
					case LicenseProperty.IsNFR: value = rc.IsFlagSet(Regcount.E_NOT_FOR_RESALE); break;
					case LicenseProperty.IsPartialEvaluation: value = rc.IsFlagSet(Regcount.E_PARTIAL_EVALUATION); break;
					case LicenseProperty.IsProductUnlicensed: value = !rc.IsLicKeyValid; break;
					case LicenseProperty.LicensedUsers: value = rc.LicensedUsers; break;
					default:
						throw new NotSupportedException("The licence component does not report " + property);
				}
			}
			return (T)Convert.ChangeType(value, typeof(T));
		}

		/// <summary>The third-party components listed in ThirdPartyLicenses.xml of the product folder.</summary>
		public ThirdPartyLicenseListObj Get3rdPartyLicensingInfo()
		{
			ThirdPartyLicenseListObj result = null;
			string path = Path.Combine(ProductPath, A_ThirdPartyLicensesFile);
			try
			{
				if (File.Exists(path))
				{
					using (FileStream fs = File.OpenRead(path))
						result = (ThirdPartyLicenseListObj)new XmlSerializer(typeof(ThirdPartyLicenseListObj)).Deserialize(fs);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Get3rdPartyLicensingInfo: {0}: {1}", path, ex);
			}
			if (result == null)
				result = new ThirdPartyLicenseListObj();
			if (result.Licenses == null)
				result.Licenses = new List<ThirdPartyLicense>();
			return result;
		}
	}
}
