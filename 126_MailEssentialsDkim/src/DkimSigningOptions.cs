using MimeKit.Cryptography;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MimeKit.Cryptography;
using MailEssentials.Logger;
using MEC.Configuration.Base;

namespace MailEssentials.Dkim
{
    public class DkimSigningOptions
    {
        #region Required Properties
        /// <summary>
        /// Gets or sets whether DKIM signing is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the domain to use for signing
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets the selector to use for signing
        /// </summary>
        public string Selector { get; set; } = "default";

        /// <summary>
        /// Gets or sets the private key store for signing
        /// This is either windowsCertificateStore or localFolder.
        /// In the case of windowsCertificateStore, the private key is retrieved from the Windows certificate store.
        /// In that case, PrivateKeyInfo contains the thumbprint of the certificate.
        /// In the case of localFolder, the private key is retrieved from a local folder in PEM format.
        /// In this case, PrivateKeyInfo contains the path of the PEM file.
        /// </summary>
        public string PrivateKeyStore { get; set; }

        /// <summary>
        /// Gets or sets the PEM file path or the thumbprint of the certificate store
        /// </summary>
        public string PrivateKeyInfo { get; set; }
        #endregion

        #region Optional Properties
        /// <summary>
        /// Gets or sets the time-to-live for signatures in seconds
        /// </summary>
        public int SignatureTTL { get; set; } = 604800; // 7 days

        /// <summary>
        /// Gets or sets the cache timeout for keys in minutes
        /// </summary>
        public int KeyCacheTimeoutMinutes { get; set; } = 10080; // 7 days

        /// <summary>
        /// Gets the cache timeout as a TimeSpan
        /// </summary>
        public TimeSpan KeyCacheTimeout => TimeSpan.FromMinutes(KeyCacheTimeoutMinutes);

        /// <summary>
        /// Gets the hash algorithm to use for signing
        /// </summary>
        public HashAlgorithmName HashAlgorithm => HashAlgorithmName.SHA256;

        /// <summary>
        /// Gets or sets whether to sign the From header
        /// </summary>
        public bool SignFromHeader { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to sign the To header
        /// </summary>
        public bool SignToHeader { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to sign the Subject header
        /// </summary>
        public bool SignSubjectHeader { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to sign the Date header
        /// </summary>
        public bool SignDateHeader { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to sign the Message-ID header
        /// </summary>
        public bool SignMessageIdHeader { get; set; } = true;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance with default values
        /// </summary>
        public DkimSigningOptions()
        {
        }

        /// <summary>
        /// Initializes a new instance with the specified domain
        /// </summary>
        public DkimSigningOptions(string domain)
        {
            Domain = domain;
        }

        /// <summary>
        /// Initializes a copy of an existing options instance
        /// </summary>
        public DkimSigningOptions(DkimSigningOptions other)
        {
            if (other == null)
                return;

            this.Enabled = other.Enabled;
            this.Domain = other.Domain;
            this.Selector = other.Selector;
            this.PrivateKeyStore = other.PrivateKeyStore;
            this.PrivateKeyInfo = other.PrivateKeyInfo;
            this.SignatureTTL = other.SignatureTTL;
            this.KeyCacheTimeoutMinutes = other.KeyCacheTimeoutMinutes;
            this.SignFromHeader = other.SignFromHeader;
            this.SignToHeader = other.SignToHeader;
            this.SignSubjectHeader = other.SignSubjectHeader;
            this.SignDateHeader = other.SignDateHeader;
            this.SignMessageIdHeader = other.SignMessageIdHeader;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Gets an iterator for the specific DKIM headers that shall be signed.
        /// </summary>
        /// <returns>An iterator of headers to sign.</returns>
        public IEnumerable<string> GetHeadersToSign()
        {
            // From MUST be signed
            yield return "From";

            if (SignToHeader)
                yield return "To";

            if (SignSubjectHeader)
                yield return "Subject";

            if (SignDateHeader)
                yield return "Date";

            if (SignMessageIdHeader)
                yield return "Message-ID";
        }

        /// <summary>
        /// Gets the list of headers to include in the signature
        /// </summary>
        public List<string> GetHeadersToIncludeInSignature()
        {
            return new List<string>(GetHeadersToSign());
        }

        /// <summary>
        /// Creates a DkimSigningOptions instance from an MELocalDomain instance
        /// </summary>
        /// <param name="localDomain">The MELocalDomain instance to convert</param>
        /// <returns>A new DkimSigningOptions instance</returns>
        public static DkimSigningOptions FromMELocalDomain(MELocalDomain localDomain)
        {
            if (localDomain == null)
            {
                _log.Error("Cannot create DkimSigningOptions from null MELocalDomain");
                throw new ArgumentNullException(nameof(localDomain));
            }

            return new DkimSigningOptions
            {
                Enabled = localDomain.DkimEnabled,
                Domain = localDomain.Entry,
                Selector = string.IsNullOrEmpty(localDomain.DkimSelector) ? "default" : localDomain.DkimSelector,
                PrivateKeyStore = localDomain.DkimPrivateKeyStore,
                PrivateKeyInfo = localDomain.DkimPrivateKeyInfo,
                SignatureTTL = localDomain.DkimSignatureTtl,
                KeyCacheTimeoutMinutes = localDomain.DkimKeyCacheTimeoutMinutes,
                SignFromHeader = localDomain.DkimHeadersFrom,
                SignToHeader = localDomain.DkimHeadersTo,
                SignSubjectHeader = localDomain.DkimHeadersSubject,
                SignDateHeader = localDomain.DkimHeadersDate,
                SignMessageIdHeader = localDomain.DkimHeadersMessageId
            };
        }

        /// <summary>
        /// Returns a string representation of this options instance
        /// </summary>
        public override string ToString()
        {
            return $"DkimSigningOptions [Domain={Domain}, Selector={Selector}, Enabled={Enabled}]";
        }
        #endregion

        #region Equality and GetHashCode
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = (DkimSigningOptions)obj;

            return Enabled == other.Enabled &&
                   Domain == other.Domain &&
                   Selector == other.Selector &&
                   PrivateKeyStore == other.PrivateKeyStore &&
                   PrivateKeyInfo == other.PrivateKeyInfo &&
                   SignatureTTL == other.SignatureTTL &&
                   KeyCacheTimeoutMinutes == other.KeyCacheTimeoutMinutes &&
                   SignFromHeader == other.SignFromHeader &&
                   SignToHeader == other.SignToHeader &&
                   SignSubjectHeader == other.SignSubjectHeader &&
                   SignDateHeader == other.SignDateHeader &&
                   SignMessageIdHeader == other.SignMessageIdHeader;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + Enabled.GetHashCode();
            hash = hash * 23 + (Domain != null ? Domain.GetHashCode() : 0);
            hash = hash * 23 + (Selector != null ? Selector.GetHashCode() : 0);
            hash = hash * 23 + (PrivateKeyStore != null ? PrivateKeyStore.GetHashCode() : 0);
            hash = hash * 23 + (PrivateKeyInfo != null ? PrivateKeyInfo.GetHashCode() : 0);
            hash = hash * 23 + SignatureTTL.GetHashCode();
            hash = hash * 23 + KeyCacheTimeoutMinutes.GetHashCode();
            hash = hash * 23 + SignFromHeader.GetHashCode();
            hash = hash * 23 + SignToHeader.GetHashCode();
            hash = hash * 23 + SignSubjectHeader.GetHashCode();
            hash = hash * 23 + SignDateHeader.GetHashCode();
            hash = hash * 23 + SignMessageIdHeader.GetHashCode();
            return hash;
        }

        public static bool operator ==(DkimSigningOptions left, DkimSigningOptions right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        public static bool operator !=(DkimSigningOptions left, DkimSigningOptions right)
        {
            return !(left == right);
        }
        #endregion

        private static readonly ILoggerEx _log = LogManager.GetLogger(typeof(DkimSigningOptions).FullName);
    }
}
