/*
 * Two charset checking modes: Block is 0 and Allow is 1.
 */
namespace MailEssentials.Configuration.Sections
{
    public enum CharsetCheckingMode
    {
        Block = 0,
        Allow = 1
    }    
}
