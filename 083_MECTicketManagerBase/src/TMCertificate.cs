/*
 * Holds a signee name with its RSA key parameters and metadata.
 */
using System.Security.Cryptography;

namespace MEC.TicketManager.Base {
    public class TMCertificate {
        public string Signee { get; set; }
        public RSAParameters RSAParameters { get; set; }
        public TMCertificateProps Properties { get; set; }
    }
}
