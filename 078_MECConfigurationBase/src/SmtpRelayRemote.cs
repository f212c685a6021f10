/*
 * Describes one relay remote by its scheme, host and recipient pattern.
 */
namespace MEC.Configuration.Base
{
    using System;

    [Serializable]
    public class SmtpRelayRemote
    {
        public string Scheme { get; set; }
        public string Hostname { get; set; }
        public string RecipientPattern { get; set; }

        /// <summary>
        /// True only when the host is not blank and ends in ".mail.protection.outlook.com",
        /// ignoring case.
        /// </summary>
        public bool IsMs365Remote =>
            !string.IsNullOrWhiteSpace(Hostname) &&
            Hostname.EndsWith(".mail.protection.outlook.com", StringComparison.OrdinalIgnoreCase);
    }
}
