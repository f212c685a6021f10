namespace MailEssentials.Utilities
{
    /// <summary>
    /// Exchange presence mode of the server (stored as an int, "modexch"): 0 = no Exchange on this server,
    /// higher values = the Exchange version found.
    /// </summary>
    public enum ExchangePresence
    {
        External = 0
    }
}
