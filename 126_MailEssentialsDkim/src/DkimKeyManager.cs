using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MimeKit.Cryptography;

using MimeKit.Cryptography;
using MailEssentials.Logger;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;

namespace MailEssentials.Dkim
{
    /// <summary>
    /// Manages RSA keys for DKIM signing
    /// </summary>
    public class DkimKeyManager : IDisposable
    {
        private const string CERTIFICATE_STORE_LOCATION = "windowsCertificateStore";
        private const string FILE_SYSTEM_STORE = "localFolder";
        private const int DEFAULT_CACHE_TIMEOUT_MINUTES = 10080;

        private readonly object _rsaLock = new object();
        private readonly ConcurrentDictionary<string, CachedDKIMSigner> _signerCache = new ConcurrentDictionary<string, CachedDKIMSigner>();
        private TimeSpan _keyCacheTimeout;
        private readonly object _timeoutLock = new object();

        /// <summary>
        /// Gets the current cache timeout
        /// </summary>
        public TimeSpan KeyCacheTimeout
        {
            get { return _keyCacheTimeout; }
            set
            {
                lock (_timeoutLock)
                {
                    if (value.TotalMilliseconds <= 0)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value), "Cache timeout must be greater than zero.");
                    }

                    _keyCacheTimeout = value;

                    // Run cleanup immediately with new timeout, considering only expired keys
                    CleanupKeys(expiredKeysOnly: true);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the DkimKeyManager class with default cache timeouts
        /// </summary>
        public DkimKeyManager()
            : this(TimeSpan.FromMinutes(DEFAULT_CACHE_TIMEOUT_MINUTES))
        {
        }

        /// <summary>
        /// Initializes a new instance of the DkimKeyManager class with custom cache timeouts
        /// </summary>
        /// <param name="cacheTimeout">Cache timeout for RSA keys</param>
        public DkimKeyManager(TimeSpan cacheTimeout)
        {
            if (cacheTimeout.TotalMilliseconds <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(cacheTimeout), "Cache timeout must be greater than zero.");
            }

            _keyCacheTimeout = cacheTimeout;

            string message = $"DkimKeyManager initialized with cache timeout of {cacheTimeout.TotalMinutes} minutes";
            _log.Info(message);

        }

        /// <summary>
        /// Creates a MimeKit DkimSigner from the private key of a certificate in the store
        /// </summary>
        /// <param name="domain">The domain for signing</param>
        /// <param name="selector">The DKIM selector</param>
        /// <param name="thumbprint">The thumbprint of the certificate to load</param>
        /// <returns>A DkimSigner</returns>
        private DkimSigner GetDkimSignerFromCertificateStore(string domain, string selector, string thumbprint)
        {
           
            X509Certificate2 certificate = null;

            try
            {
                // Normalize thumbprint (remove spaces, make uppercase)
                thumbprint = thumbprint.Replace(" ", "").ToUpperInvariant();

                // Try to find certificate in the local machine store
                certificate = FindCertificateByThumbprint(thumbprint, StoreLocation.LocalMachine);

                // Fail if the certificate was not found
                if (certificate == null)
                {
                    string errorMessage = $"Certificate with thumbprint {thumbprint} not found in any certificate store";
                    _log.Error(errorMessage);
                    throw new DkimKeyLoadException(errorMessage);
                }

                // Check if certificate has private key
                if (!certificate.HasPrivateKey)
                {
                    string errorMessage = $"Certificate with thumbprint {thumbprint} does not have a private key";
                    _log.Error(errorMessage);
                    throw new DkimKeyLoadException(errorMessage);
                }

                // Get RSA private key from certificate
                RSA rsaKey = certificate.GetRSAPrivateKey();
                if (rsaKey == null)
                {
                    string errorMessage = $"Certificate with thumbprint {thumbprint} does not contain an RSA private key";
                    _log.Error(errorMessage);
                    throw new DkimKeyLoadException(errorMessage);
                }
                rsaKey.Dispose();

                // Create DkimSigner with default settings
                DkimSigner dkimSigner = new DkimSigner(
                    certificate.GetPrivateKeyAsAsymmetricKeyParameter(),
                    domain,
                    selector,
                    DkimSignatureAlgorithm.RsaSha256)
                {
                    SignatureAlgorithm = DkimSignatureAlgorithm.RsaSha256,
                    HeaderCanonicalizationAlgorithm = DkimCanonicalizationAlgorithm.Relaxed,
                    BodyCanonicalizationAlgorithm = DkimCanonicalizationAlgorithm.Relaxed,
                    AgentOrUserIdentifier = "@" + domain,
                    QueryMethod = "dns/txt"
                };
               
                return dkimSigner;
            }
            catch (DkimKeyLoadException)
            {
                // Re-throw our custom exceptions
                throw;
            }
            catch (Exception ex)
            {
                string errorMessage = $"Failed to load RSA key from certificate store: {ex.ToString()}";
                _log.Error(errorMessage);
                throw new DkimKeyLoadException($"Failed to load RSA key from certificate store: {ex.Message}", ex);
            }
            finally
            {
                if(certificate != null)
                {
                    certificate.Dispose();
                } 
            }
        }

        /// <summary>
        /// Creates a MimeKit DkimSigner from a PEM file
        /// </summary>
        /// <param name="domain">The domain for signing</param>
        /// <param name="selector">The DKIM selector</param>
        /// <param name="pemFile">Path of the PEM file to load</param>
        /// <returns>A DkimSigner</returns> 
        private DkimSigner GetDkimSignerFromPemFile(string domain, string selector, string pemFile)
        {
            DkimSigner dkimSigner = new DkimSigner(
                pemFile,
                domain,
                selector,
                DkimSignatureAlgorithm.RsaSha256)
            {
                SignatureAlgorithm = DkimSignatureAlgorithm.RsaSha256,
                HeaderCanonicalizationAlgorithm = DkimCanonicalizationAlgorithm.Relaxed,
                BodyCanonicalizationAlgorithm = DkimCanonicalizationAlgorithm.Relaxed,
                AgentOrUserIdentifier = "@" + domain,
                QueryMethod = "dns/txt"
            };
            return dkimSigner;
            

        }

        /// <summary>
        /// Creates or returns a cached signer for the specified options
        /// </summary>
        /// <param name="options">DKIM signing options</param>
        /// <returns>Cached or new DKimSigner</returns>
        /// <exception cref="ArgumentNullException">Thrown when options is null</exception>
        /// <exception cref="DkimKeyLoadException">Thrown when the private key cannot be loaded</exception>
        public DkimSigner DkimSignerFactory(DkimSigningOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            // Key: domain|privateKeyStore|privateKeyInfo
            string cacheKey = $"{options.Domain}|{options.PrivateKeyStore}|{options.PrivateKeyInfo}";

            // Check if we have a cached signer for this key
            CachedDKIMSigner cachedSigner;
            lock (_timeoutLock)
            {
                if (_signerCache.TryGetValue(cacheKey, out cachedSigner))
                {
                    // If the key hasn't expired, return it
                    if (DateTime.UtcNow - cachedSigner.LastAccessed < _keyCacheTimeout)
                    {
                        // Update last accessed time
                        cachedSigner.LastAccessed = DateTime.UtcNow;
                        return cachedSigner.Key;
                    }
                }
            }

            // Remove the old entry
            CachedDKIMSigner oldEntry;
            if (_signerCache.TryRemove(cacheKey, out oldEntry))
            {
                oldEntry = null;
            }

            // If no cached key or it expired, load a new one
            DkimSigner signer = null;
            try
            {
                // Load the key based on store type
                if (options.PrivateKeyStore.Equals(CERTIFICATE_STORE_LOCATION, StringComparison.OrdinalIgnoreCase))
                {
                    signer = GetDkimSignerFromCertificateStore(options.Domain, options.Selector, options.PrivateKeyInfo);
                }
                else // Default to file system
                {
                    signer = GetDkimSignerFromPemFile(options.Domain, options.Selector, options.PrivateKeyInfo);
                }

                // Cache the new signer
                var newSigner = new CachedDKIMSigner
                {
                    Key = signer,
                    LastAccessed = DateTime.UtcNow
                };

                lock (_timeoutLock)
                {
                    _signerCache[cacheKey] = newSigner;
                }

                return signer;
            }
            catch (Exception ex)
            {
                // Release the reference to the signer
                if (signer != null)
                {
                    signer = null;
                }

                _log.Error($"Failed to load RSA private key: {ex.ToString()}");

                if (ex is DkimKeyLoadException)
                    throw;

                throw new DkimKeyLoadException("Failed to load RSA private key", ex);
            }
        }

        /// <summary>
        /// Validates if an RSA key is suitable for DKIM signing
        /// </summary>
        /// <param name="key">The RSA key to validate</param>
        /// <returns>True if the key is valid, otherwise false</returns>
        public bool IsValidRsaKey(RSA key)
        {
            if (key == null)
                return false;

            try
            {
                // Check key size - only 2048 to 4096 bit keys are accepted
                int keySize = key.KeySize;
                if (keySize < 2048)
                {
                    _log.Warn($"RSA key size {keySize} bits is less than the minimum of 2048 bits");
                    return false;
                }
                if (keySize > 4096)
                {
                    _log.Warn($"RSA key size {keySize} bits exceeds the maximum of 4096 bits");
                    return false;
                }

                // Random test data
                byte[] hash = new byte[32]; // SHA-256 length
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(hash);
                }

                // Test signing random data to ensure the key works with the SHA-256 algorithm
                byte[] signature;
                lock (_rsaLock)
                {
                    signature = key.SignData(hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
                return signature != null && signature.Length > 0;
            }
            catch (Exception ex)
            {
                _log.Error($"Error validating RSA key: {ex.ToString()}");
                return false;
            }
        }

        /// <summary>
        /// Attempts to find a certificate by thumbprint in the specified certificate store
        /// </summary>
        private X509Certificate2 FindCertificateByThumbprint(string thumbprint, StoreLocation storeLocation)
        {
            X509Store store = null;
            try
            {
                store = new X509Store(StoreName.My, storeLocation);
                store.Open(OpenFlags.ReadOnly);

                X509Certificate2Collection certificates = store.Certificates.Find(
                    X509FindType.FindByThumbprint, thumbprint, false);

                if (certificates.Count > 0)
                {
                    var foundMessage = $"Found certificate with thumbprint {thumbprint} in {storeLocation} store";
                    _log.Info(foundMessage);
                    var result = new X509Certificate2(certificates[0]);
                    foreach (var found in certificates)
                    {
                        found.Dispose();
                    }
                    return result;
                }

                var notFoundMessage = $"Certificate with thumbprint {thumbprint} not found in {storeLocation} store";
                _log.Info(notFoundMessage);
                return null;
            }
            catch (Exception ex)
            {
                var errorMessage = $"Error searching for certificate: {ex.ToString()}";
                _log.Error(errorMessage);
                return null;
            }
            finally
            {
                if (store != null)
                {
                    store.Dispose();
                }
            }
        }

        /// <summary>
        /// Cleans up expired keys from memory
        /// </summary>
        /// <param name="expiredKeysOnly">If true, only remove keys that have expired</param>
        private void CleanupKeys(bool expiredKeysOnly)
        {
            var keysToRemove = _signerCache.Keys.ToList();

            foreach (var key in keysToRemove)
            {
                CachedDKIMSigner cachedSigner;
                if (_signerCache.TryGetValue(key, out cachedSigner))
                {
                    if (!expiredKeysOnly || (DateTime.UtcNow - cachedSigner.LastAccessed >= _keyCacheTimeout))
                    {
                        CachedDKIMSigner removedSigner;
                        if (_signerCache.TryRemove(key, out removedSigner))
                        {
                            // Release the reference to the removed signer
                            try
                            {
                                lock (_rsaLock)
                                {
                                    removedSigner = null;
                                }
                            }
                            catch(Exception ex)
                            {
                                string error = $"Error disposing expired key: {ex.Message}";
                                _log.Debug(error);
                            }
                            
                        }
                    }
                }
            }
        }
        private static readonly ILoggerEx _log = LogManager.GetLogger(typeof(DkimKeyManager).FullName);
        /// <summary>
        /// Releases resources used by this instance
        /// </summary>
        public void Dispose()
        {
            lock (_timeoutLock)
            {
                // Clear all cached keys
                CleanupKeys(false);
                _signerCache.Clear();
            }
        }

        /// <summary>
        /// Internal class to hold cached signers with expiration info
        /// </summary>
        private class CachedDKIMSigner
        {
            public DkimSigner Key { get; set; }
            public DateTime LastAccessed { get; set; }
        }
    }
}
