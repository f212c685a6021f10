/*
 * Category names used as registered names. The installer and ResetToZero act only on names that
 * have an entry in MailEssentialsPerformanceCounters.Mapping.
 */
namespace MailEssentials.PerformanceCounters.Metadata
{
    internal static class PerformanceCounterCategories
    {
        #region Performance Counter Categories

        /// <summary>
        /// The antispam and inbound categories are created MultiInstance, with one instance per
        /// name passed to Initialize.
        /// </summary>
        public const string AntispamPerformanceCounterCategory = "LANDETRO MailEssentials Antispam";

        public const string InboundPerformanceCounterCategory = "LANDETRO MailEssentials Inbound";

        public const string OutboundAntispamCounterCategory = "LANDETRO MailEssentials Outbound";

        public const string EmailSecurityCounterCategory = "LANDETRO MailEssentials EmailSecurity";

        public const string SmtpCounterCategory = "LANDETRO MailEssentials Smtp";

        #endregion
    }
}
