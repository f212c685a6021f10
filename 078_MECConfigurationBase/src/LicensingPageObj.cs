/*
 * Carries the values shown on a licensing page: the key, evaluation state for the anti-spam and
 * email security engines, user counts, grace period, purchase and evaluation addresses, and
 * subscription and pardon details. Every member is an independent auto-property, so flags such as
 * IsNumberOfUsersExceeded and the days-left counts are not derived here and must be set
 * consistently by whoever fills the object.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class LicensingPageObj
    {
        public string LicenseKey { get; set; }
        public EngineLicenseStatus AntiSpamStatus { get; set; }
        public DateTime AntiSpamEvalDate { get; set; }
        public int AntiSpamEvaluationDays { get; set; }
        public int AntiSpamEvaluationDaysLeft { get; set; }

        public EngineLicenseStatus EmailSecurityStatus { get; set; }
        public DateTime EmailSecurityEvalDate { get; set; }
        public int EmailSecurityEvaluationDays { get; set; }
        public int EmailSecurityEvaluationDaysLeft { get; set; }

        public int NumberOfLicensedUsers { get; set; }
        public int NumberOfCurrentUsers { get; set; }
        public bool IsNumberOfUsersExceeded { get; set; }
        public bool IsGracePeriodExpired { get; set; }

        public string BuyAddress { get; set; }
        public string EvaluationAddress { get; set; }
        public bool IsShowNagware { get; set; }
        public bool IsNotForRetail { get; set; }

        public bool IsWholeProductEvaluation { get; set; }
        public bool IsWholeProductEvaluationExtended { get; set; }

        public DateTime GracePeriodExpiryDate { get; set; }
        public LicenseType LicenseType { get; set; }

        /// <summary>
        /// The DateTime members hold DateTime.MinValue until they are assigned.
        /// </summary>
        public bool IsSubscribed { get; set; }
        public DateTime SubscriptionExpiry { get; set; }
        public int SubscriptionDaysLeft { get; set; }
        public bool IsSubscriptionPardoned { get; set; }
        public int SubscriptionPardonPeriod { get; set; }
        public DateTime SubscriptionPardonExpiry { get; set; }
        public int SubscriptionPardonDaysLeft { get; set; }
    }
}
