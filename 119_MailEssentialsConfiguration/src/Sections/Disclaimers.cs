namespace MailEssentials.Configuration.Sections
{
    public enum DisclaimerType
    {
        UserDisclaimer = 0,
        DomainDisclaimer
    }

    public enum DisclaimerPosition
    {
        Top = 1,
        Bottom
    }
}
