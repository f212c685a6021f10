/*
 * Groups three small enums and a class of string codes; each enum's zero member (Valid,
 * MailEssentials, None) is its default.
 */
namespace MEC.Configuration.Base
{
    public enum Ms365GatewayIpsStatus
    {
        Valid = 0,
        Missing = 1,
        Invalid = 2,
        MailEssentialsRequiredMissing = Missing
    }

    public enum Ms365QuarantineMode
    {
        MailEssentials = 0,
        Microsoft365 = 1
    }

    public enum Ms365SecretExpiryNotice
    {
        None = 0,
        Expiring = 1,
        Expired = 2
    }

    /// <summary>
    /// These are const, so their text is compiled into any assembly that uses them; changing one
    /// means rebuilding those callers.
    /// </summary>
    public static class Ms365GraphSyncErrorCodes
    {
        public const string Ok = "OK";
        public const string NotConfigured = "NOT_CONFIGURED";
        public const string MissingCredentials = "MISSING_CREDENTIALS";
        public const string AuthFailed = "AUTH_FAILED";
        public const string InsufficientPermissions = "INSUFFICIENT_PERMISSIONS";
        public const string Error = "ERROR";
    }
}
