/*
 * Bit flags for Exchange server roles that combine with |. Unsupported (0) means no role, and the
 * role-name aliases reuse the values of the base flags.
 */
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
        ManagementTools = 64,
        // the role names the bootstrapper uses
        MailboxRole = Mailbox,
        HubTransportRole = Transport,
        FrontEndRole = FrontLineTransport,
        Exchange2003Features = Mailbox | Transport
    }
}
