/*
 * Six filter levels numbered 0 to 5; Recipient aliases To and AllInclusive aliases From.
 */
namespace MailEssentials.Configuration.Sections
{
    public enum EmailAddressFilterLevel
    {
        MimeTo = 0,
        MimeFrom,
        SmtpTo,
        SmtpFrom,
        To,
        From,
        Recipient = To,
        AllInclusive = From
    }
}
