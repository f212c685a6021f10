/*
 * Declares ticket operations: turning a signature string into a payload, checking a signature
 * against a payload, and listing or marking certificates for synchronization.
 */
using System.Collections.Generic;

namespace MEC.TicketManager.Base {
    public interface ITicketManager {
        TMPayload Encrypt(string signature);

        bool Verify(TMSignature verifySignature, TMPayload tmPayload);

        List<string> GetCertificatesForSynch();

        List<string> GetAllCertificatesForSynch();

        bool SetCertificatesSynched(List<string> certList);
    }
}
