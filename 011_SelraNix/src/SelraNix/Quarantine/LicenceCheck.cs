using System;
using MEC.Configuration;
using MEC.Configuration.Base;

namespace SelraNix.Quarantine
{
	/// <summary>
	/// The licence questions the quarantine pages ask the configuration service (MEC.Configuration.RemotingHelper),
	/// answered from its licence page information.
	/// </summary>
	public static class LicenceCheck
	{
		/// <summary>
		/// expired: the product may not be used as licensed. messageCode selects the page's text:
		/// 0 evaluation over, 1 licence state could not be read, 2 no valid licence, -1 none.
		/// </summary>
		public static void checkProductExpiry(this RemotingHelper helper, ref int messageCode, ref bool expired)
		{
			LicensingPageObj info = helper.GetLicensePageInfo();
			switch(info.EmailSecurityStatus)
			{
				case EngineLicenseStatus.Licensed:
				case EngineLicenseStatus.Evaluation:
					messageCode = -1;
					expired = false;
					break;
				case EngineLicenseStatus.EvaluationExpired:
					messageCode = 0;
					expired = true;
					break;
				case EngineLicenseStatus.ErrLic:
					messageCode = 1;
					expired = true;
					break;
				default:
					messageCode = 2;
					expired = true;
					break;
			}
		}

		public static bool isEval(this RemotingHelper helper)
		{
			return helper.GetLicensePageInfo().IsWholeProductEvaluation;
		}

		public static int GetDaysLeft(this RemotingHelper helper)
		{
			return helper.GetLicensePageInfo().EmailSecurityEvaluationDaysLeft;
		}

		public static bool GetIsNfr(this RemotingHelper helper)
		{
			return helper.GetLicensePageInfo().IsNotForRetail;
		}
	}
}
