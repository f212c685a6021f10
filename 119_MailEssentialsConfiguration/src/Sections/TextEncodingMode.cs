/*
 * Three text encoding modes: UseEmailCharacterSet is 0, ConvertToUtf8 is 1 and Placeholders is 2.
 */
namespace MailEssentials.Configuration.Sections
{
    public enum TextEncodingMode
    {
        ConvertToUtf8 = 1,
        UseEmailCharacterSet = 0,
        Placeholders = 2
    }
}
