/*
 * Four HTML encoding modes; UseEmailCharacterSet is 0 and the others are 1 to 3.
 */
namespace MailEssentials.Configuration.Sections
{
    public enum HtmlEncodingMode
    {
        ConvertToUtf8 = 1,
        UseHtmlEncoding = 2,
        UseEmailCharacterSet = 0,
        Placeholders = 3
    }
}
