/*
 * Serializable pair of a signee name and signature string.
 */
using System;

namespace MEC.TicketManager.Base {
    [Serializable]
    public class TMPayload {
        public string Signee { get; set; }
        public string Signature { get; set; }
    }
}
