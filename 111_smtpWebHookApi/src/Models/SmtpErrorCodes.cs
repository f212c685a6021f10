/*
 * SMTP reply codes and texts for scan responses: 250 accepts, 451 asks the sender to retry later,
 * and 550 refuses permanently.
 */
namespace smtpWebHookApi.Models
{
    public static class SmtpErrorCodes
    {
        public const int Success = 250;
        public const string SuccessMessage = "250 OK";
        public const int TemporaryLocalError = 451;
        public const string TemporaryLocalErrorMessage = "451 4.3.0 Temporary local problem, please try again later";
        public const int Rejected = 550;
        public const string BlockedSenderMessage = "550 5.7.1 Sender blocked";
        public const string QuarantinedMessage = "550 5.7.1 Message quarantined";
    }
}
