using System.Runtime.InteropServices;
using System.ComponentModel;

namespace MailEssentials.TicketManager.Proxy
{
    /// <summary>
    /// Interface definition for Ticketmanager, used for managing signatures in device agents
    /// </summary>
    [Guid("C46E3799-6970-4E6A-95E2-647019F0C79E")]
    [ComVisible(true)]
    public interface ITicketManagerProxy
    {
        [Description("Initialize TicketManagerProxy")]
        void Init();

        /// <summary>
        /// Get a ticket from the manager - used by outbound agent
        /// </summary>
        void GetTicket(string emailSubject, out string signee, out string signature);

        /// <summary>
        /// Verify a ticket from the manager - used by inboud agent
        /// </summary>
        bool VerifyTicket(string emailSubject, string signee, string signature);

        /// <summary>
        /// Email header name containing signee
        /// </summary>
        string SigneeHeaderName { get; }

        /// <summary>
        /// Email header name containing signature
        /// </summary>
        string SignatureHeaderName { get; }
    }
}
