/*
 * String constants naming the SMTP and EX sender address types.
 */
namespace MEC.Outlook.Core
{
    public class MessageSenderType
    {
        public const string SMTP = "SMTP";
        public const string EX = "EX";
    }
}
