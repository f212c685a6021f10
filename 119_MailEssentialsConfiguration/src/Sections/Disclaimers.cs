/*
 * Disclaimer type and position enums; User and Domain alias 0 and 1, AboveMessage and BelowMessage
 * alias Top (1) and Bottom (2).
 */
namespace MailEssentials.Configuration.Sections
{
    public enum DisclaimerType
    {
        UserDisclaimer = 0,
        DomainDisclaimer,
        User = UserDisclaimer,
        Domain = DomainDisclaimer
    }

    public enum DisclaimerPosition
    {
        Top = 1,
        Bottom,
        AboveMessage = Top,
        BelowMessage = Bottom
    }
}
