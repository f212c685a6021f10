using System;
using System.Globalization;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// Pure, WCF-free decision logic for Microsoft 365 operator notifications.
    ///
    /// Sync-error policy: a persistent Entra auth/permission error re-sends at most once per
    /// 23.5h (~daily) while the error stays the same. A new notification is allowed as soon as
    /// the error code changes.
    ///
    /// Secret-expiry policy: with the secret end date entered, warn once at
    /// T-30 days and once at expiry.
    ///
    /// All methods take the clock as an explicit parameter so every rule is unit-testable without
    /// a WCF host, a clock seam, or a mail send.
    /// </summary>
    public static class Ms365NotificationPolicy
    {
        /// <summary>Graph sync stale if no successful sync has completed in this window.</summary>
        public const int GraphSyncGraceDays = 30;

        /// <summary>Client secret warning window before its entered end date.</summary>
        public const int SecretExpiryWarningDays = 30;

        private static readonly TimeSpan ErrorReminderInterval = TimeSpan.FromMinutes(1410);

        private static readonly string[] SecretEndDateFormats = new[]
        {
            "yyyy-MM-dd",
            "yyyy-MM-dd HH:mm",
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd HH:mm:ss'Z'",
            "yyyy-MM-dd'T'HH:mm",
            "yyyy-MM-dd'T'HH:mm:ss",
            "yyyy-MM-dd'T'HH:mm:ss'Z'",
            "MM/dd/yyyy HH:mm:ss"
        };

        /// <summary>
        /// True when mail polling has not completed a successful sync in the grace window.
        /// </summary>
        public static bool IsGraphSyncStale(DateTime? lastSuccessfulSyncUtc, DateTime nowUtc)
        {
            if (lastSuccessfulSyncUtc == null)
            {
                return true;
            }
            return (AsUtc(nowUtc) - AsUtc(lastSuccessfulSyncUtc.Value))
                > TimeSpan.FromDays(GraphSyncGraceDays);
        }

        public static string GetStaleSyncEpisodeKey(DateTime? lastSuccessfulSyncUtc)
        {
            if (lastSuccessfulSyncUtc == null)
            {
                return "never";
            }
            return AsUtc(lastSuccessfulSyncUtc.Value).ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>An Entra error that was actionable and needs admin attention.</summary>
        public static bool IsNotifiableSyncError(string errorCode)
        {
            return errorCode == "AUTH_FAILED"
                || errorCode == "INSUFFICIENT_PERMISSIONS";
        }

        /// <summary>
        /// An error clearing means the credential has been fixed (or polling is off),
        /// so the reminder can arm again for the next failure.
        /// </summary>
        public static bool ClearsSyncErrorNotification(string errorCode)
        {
            return string.IsNullOrEmpty(errorCode)
                || errorCode == "OK"
                || errorCode == "NOT_CONFIGURED"
                || errorCode == "MISSING_CREDENTIALS";
        }

        /// <summary>
        /// True when the stored error warrants (re)sending its operator notification: either the
        /// code changed since the last send, or still the same error but the daily reminder is due.
        /// </summary>
        public static bool IsSyncErrorNotificationDue(Ms365GraphSyncStateBase state, DateTime nowUtc)
        {
            if (state == null || !IsNotifiableSyncError(state.LastErrorCode))
            {
                return false;
            }
            if (state.LastNotifiedErrorCode != state.LastErrorCode
                || state.LastErrorNotificationUtc == null)
            {
                return true;
            }
            return (AsUtc(nowUtc) - AsUtc(state.LastErrorNotificationUtc.Value))
                >= ErrorReminderInterval;
        }

        /// <summary>
        /// Which secret notice (if any) is due now. T-30 and expired fire at most once per
        /// stored end date.
        /// </summary>
        public static Ms365SecretExpiryNotice GetDueSecretExpiryNotice(
            Ms365GraphSettings settings, Ms365GraphSyncStateBase state, DateTime nowUtc)
        {
            if (settings == null || state == null || settings.ClientSecretEndDateUtc == null
                || !HasCredentials(settings))
            {
                return Ms365SecretExpiryNotice.None;
            }

            DateTime endUtc = AsUtc(settings.ClientSecretEndDateUtc.Value);
            DateTime nowValue = AsUtc(nowUtc);

            if (nowValue >= endUtc)
            {
                return IsSameMoment(state.SecretExpiredNotifiedForEndDateUtc, endUtc)
                    ? Ms365SecretExpiryNotice.None : Ms365SecretExpiryNotice.Expired;
            }

            if (nowValue >= endUtc.AddDays(-SecretExpiryWarningDays))
            {
                return IsSameMoment(state.SecretExpiringNotifiedForEndDateUtc, endUtc)
                    ? Ms365SecretExpiryNotice.None : Ms365SecretExpiryNotice.Expiring;
            }

            return Ms365SecretExpiryNotice.None;
        }

        /// <summary>Whole days left until the secret end date, rounded up; 0 once reached.</summary>
        public static int GetDaysLeft(DateTime endUtc, DateTime nowUtc)
        {
            TimeSpan left = AsUtc(endUtc) - AsUtc(nowUtc);
            if (left <= TimeSpan.Zero)
            {
                return 0;
            }
            return (int)Math.Ceiling(left.TotalDays);
        }

        /// <summary>
        /// Parse only what the operator entered in the end-date UI: date-only or explicit
        /// time-of-day instants, optionally followed by "UTC". Other formats fail.
        /// </summary>
        public static bool TryParseSecretEndDate(string input, out DateTime? endDateUtc)
        {
            endDateUtc = null;
            string text = (input ?? string.Empty).Trim();
            if (text.EndsWith("UTC", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.Length - 3).Trim();
            }
            if (text.Length == 0)
            {
                return true;
            }
            DateTime parsed;
            if (!DateTime.TryParseExact(text, SecretEndDateFormats, CultureInfo.InvariantCulture,
                DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite
                | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AdjustToUniversal
                | DateTimeStyles.AssumeUniversal, out parsed))
            {
                return false;
            }
            // Time-of-day entries have no sub-minute meaning: snap to the minute.
            parsed = parsed.AddTicks(-(parsed.Ticks % TimeSpan.TicksPerMinute));
            endDateUtc = DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
            return true;
        }

        public static string FormatSecretEndDate(DateTime? endDateUtc)
        {
            if (endDateUtc == null)
            {
                return string.Empty;
            }
            DateTime value = AsUtc(endDateUtc.Value);
            return value.ToString(
                value.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm",
                CultureInfo.InvariantCulture);
        }

        public static bool HasCredentials(Ms365GraphSettings settings)
        {
            return settings != null
                && !string.IsNullOrWhiteSpace(settings.TenantId)
                && !string.IsNullOrWhiteSpace(settings.ClientId)
                && !string.IsNullOrWhiteSpace(settings.ClientSecret);
        }

        public static DateTime AsUtc(DateTime value)
        {
            return value.Kind == DateTimeKind.Local
                ? value.ToUniversalTime()
                : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

        private static bool IsSameMoment(DateTime? notifiedFor, DateTime endUtc)
        {
            return notifiedFor != null && AsUtc(notifiedFor.Value) == endUtc;
        }
    }
}
