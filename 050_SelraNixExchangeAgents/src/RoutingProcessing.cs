namespace SelraNix.ExchangeAgents
{
    /// <summary>
    /// How the recipient responds to the message.
    /// </summary>
    public enum RecipientResponse
    {
        DoesNotCare,
        AcceptsMessage,
        RejectsMessage
    }

    /// <summary>
    /// Sort of recipient making the response.
    /// </summary>
    public enum RecipientType
    {
        Exchange = 1,
        Smtp = 2,
        Unknown = 4
    }
}
