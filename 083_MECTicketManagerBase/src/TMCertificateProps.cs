/*
 * Plain property bag of certificate metadata, including its server and sync flags.
 */
using System;

namespace MEC.TicketManager.Base {
    public class TMCertificateProps {
        public DateTime CreationDate { get; set; }
        public string Server { get; set; }
        public bool HasPassiveCertificate { get; set; }
        public bool MultiSiteSynched { get; set; }
    }
}
