namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// A local (internal) e-mail domain with its DKIM signing settings.
    /// </summary>
    public class LocalDomain
    {
        public LocalDomain(int id, string domain, string description)
        {
            Id = id;
            Domain = domain;
            Description = description;
            DkimSignatureTtl = 604800;
        }

        public int Id { get; private set; }

        public string Domain { get; private set; }

        public string Description { get; private set; }

        public bool DkimEnabled { get; set; }

        public string DkimPrivateKeyStore { get; set; }

        public string DkimPrivateKeyInfo { get; set; }

        public string DkimCertificateName { get; set; }

        /// <summary>Signature lifetime in seconds (default 7 days).</summary>
        public int DkimSignatureTtl { get; set; }

        public bool DkimHeadersFrom { get; set; }

        public bool DkimHeadersTo { get; set; }

        public bool DkimHeadersSubject { get; set; }

        public bool DkimHeadersDate { get; set; }

        public bool DkimHeadersMessageId { get; set; }

        public string DkimSelector { get; set; }
    }
}
