// Stands in for LANDETRO.Licensing.CheckLicense of the product's licence library, which is not
// available here. What it really does: decodes the licence key of a product and reports the licence
// state (valid key, evaluation, expiry, grace periods, user limit, edition and flags).
// This stand-in always refuses: no key is ever valid, the evaluation and every grace period are over,
// no users are licensed and no flag or edition is set. It never makes or accepts a key.
using System;

namespace LANDETRO.Licensing
{
	public class CheckLicense : IDisposable
	{
		readonly uint productId;
		readonly string key;
		readonly string productPath;

		public CheckLicense(uint productId, string key, string productPath)
		{
			this.productId = productId;
			this.key = key;
			this.productPath = productPath;
		}

		public bool IsLicKeyValid { get { return false; } }
		public bool IsEvaluation { get { return false; } }
		public int EvaluationPeriod { get { return 0; } }
		public bool IsEvalExpired { get { return true; } }
		public bool IsFreeVersionExpired { get { return true; } }
		public bool IsGracePeriodExpired { get { return true; } }
		public bool IsAboveUserLimit { get { return false; } }
		public int LicensedUsers { get { return 0; } }
		public bool IsUnlimited { get { return false; } }
		public bool SendEvalNotification { get { return false; } }
		public bool SendEvalExpiredNotification { get { return false; } }
		public int GracePeriodDays { get { return 0; } }
		public DateTime InstallTime { get { return DateTime.MinValue; } }
		public int Edition { get { return 0; } }

		public bool EvalExpiredNotification(out int daysLeft)
		{
			daysLeft = 0;
			return true;
		}

		public bool EvalGPExpiredNotification(out int daysLeft)
		{
			daysLeft = 0;
			return true;
		}

		public bool AboveUserLimitGPNotification(out int daysLeft)
		{
			daysLeft = 0;
			return false;
		}

		public bool IsExtendedEvalExpired(out int daysleft)
		{
			daysleft = 0;
			return true;
		}

		public bool IsFlagSet(uint flag)
		{
			return false;
		}

		public void Dispose()
		{
		}
	}
}
