namespace MailEssentials.Configuration
{
    /// <summary>Features which can be switched on and off.</summary>
    public enum Features
    {
        IpAddressWhitelisting = 0,
        Greylisting,
        Spamrazer,
        SpamrazerSpf,
        Antiphishing,
        SpamUrlScanning,
        Dnsbl,
        Whitelist,
        EmailBlacklist,
        SpamKeywordChecking,
        ContentChecking,
        AttachmentChecking
    }
}
