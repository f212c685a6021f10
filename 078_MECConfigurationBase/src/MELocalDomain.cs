/*
 * A local domain of the product with its DKIM signing settings. DkimPrivateKeyStore is
 * "localFolder" (DkimPrivateKeyInfo is a .pem file) or "windowsCertificateStore"
 * (DkimCertificateName names the certificate).
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class MELocalDomain
    {
        public MELocalDomain()
        {
            DkimSignatureTtl = 604800;
            DkimKeyCacheTimeoutMinutes = 10080;
        }

        public int ID { get; set; }
        public string Entry { get; set; }
        public string Description { get; set; }
        public bool DkimEnabled { get; set; }
        public string DkimSelector { get; set; }
        public string DkimPrivateKeyStore { get; set; }
        public string DkimPrivateKeyInfo { get; set; }
        public string DkimCertificateName { get; set; }
        /// <summary>Signature lifetime in seconds (7 days by default).</summary>
        public int DkimSignatureTtl { get; set; }
        public int DkimKeyCacheTimeoutMinutes { get; set; }
        public bool DkimHeadersFrom { get; set; }
        public bool DkimHeadersTo { get; set; }
        public bool DkimHeadersSubject { get; set; }
        public bool DkimHeadersDate { get; set; }
        public bool DkimHeadersMessageId { get; set; }
    }
}
