/*
 * Microsoft 365 (Graph) connection settings, the state of the Graph sync that the service keeps,
 * and the split of a stored sync error into the message shown and its details.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class Ms365GraphSettings
    {
        public bool IsEnabled { get; set; }
        public string TenantId { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public DateTime? ClientSecretEndDateUtc { get; set; }
        public int SyncIntervalMinutes { get; set; }
        public Ms365QuarantineMode QuarantineMode { get; set; }
        /// <summary>Public IPv4 addresses/ranges of this gateway, as entered (see Ms365GatewayPublicIps).</summary>
        public string GatewayPublicIPs { get; set; }
    }

    /// <summary>
    /// What the notification rules (Ms365NotificationPolicy) read: the domains the last sync found,
    /// the last error code and which notifications were already sent.
    /// </summary>
    [Serializable]
    public class Ms365GraphSyncStateBase
    {
        public List<string> GraphDomains { get; set; }
        public string LastErrorCode { get; set; }
        public string LastNotifiedErrorCode { get; set; }
        public DateTime? LastErrorNotificationUtc { get; set; }
        public DateTime? SecretExpiringNotifiedForEndDateUtc { get; set; }
        public DateTime? SecretExpiredNotifiedForEndDateUtc { get; set; }
    }

    [Serializable]
    public class Ms365GraphSyncState : Ms365GraphSyncStateBase
    {
        public string LastError { get; set; }
        public DateTime? LastSuccessfulSyncUtc { get; set; }
    }

    public static class Ms365GraphSyncErrorText
    {
        /// <summary>
        /// The first line of a stored error is the message; the lines after it are the details
        /// (empty when there are none).
        /// </summary>
        public static void Split(string lastError, out string message, out string details)
        {
            string text = (lastError ?? string.Empty).Trim();
            int newLine = text.IndexOf('\n');
            if (newLine < 0)
            {
                message = text;
                details = string.Empty;
                return;
            }
            message = text.Substring(0, newLine).Trim();
            details = text.Substring(newLine + 1).Trim();
        }
    }
}
