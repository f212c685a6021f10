using System;

namespace MailEssentials.Installer.Common
{

    [Flags]
    public enum ExchangeFeatures
    {
        Unsupported = 0,
        Mailbox = 1,
        Transport = 2,
        FrontLineTransport = 4,
        EdgeTransport = 8,
        UnifiedMessaging = 16,
        ClientAccess = 32,
        Exchange2003Features = Mailbox | Transport
    }
}
