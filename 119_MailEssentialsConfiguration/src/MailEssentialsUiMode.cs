/*
 * Three user interface modes with values 0 to 2, in declaration order.
 */
namespace MailEssentials.Configuration
{
    public enum MailEssentialsUiMode
    {
        IISHosted,
        CassiniHosted,
        Full
    }
}
