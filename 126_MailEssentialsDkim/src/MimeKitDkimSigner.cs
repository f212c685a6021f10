using MimeKit;
using MimeKit.Cryptography;
using System;
using System.IO;
using System.Security.Cryptography;
using MailEssentials.Logger;


namespace MailEssentials.Dkim
{
    /// <summary>
    /// Implementation of DKIM signing using MimeKit's DkimSigner
    /// </summary>
    public class MimeKitDkimSigner : IDkimSigner
    {
        private readonly DkimKeyManager _keyManager;
        private readonly object _rsaLock = new object();
        private readonly object _signingLock = new object(); 

        /// <summary>
        /// Gets whether relaxed/relaxed canonicalization is supported (always true for this implementation)
        /// </summary>
        public bool SupportsRelaxedRelaxedCanonicalization => true;

        /// <summary>
        /// Initializes a new instance of the MimeKitDkimSigner class
        /// </summary>
        public MimeKitDkimSigner()
        {
            _keyManager = new DkimKeyManager();
        }

        /// <summary>
        /// Initializes a new instance with custom key cache timeout
        /// </summary>
        /// <param name="keyCacheTimeout">How long to cache RSA keys</param>
        public MimeKitDkimSigner(TimeSpan keyCacheTimeout)
        {
            _keyManager = new DkimKeyManager(keyCacheTimeout);
            string message = $"MimeKitDkimSigner initialized with key cache timeout of {keyCacheTimeout.TotalMinutes} minutes";
            _log.Info(message);
        }

        /// <summary>
        /// Initializes a new instance with a custom key manager
        /// </summary>
        /// <param name="keyManager">Custom key manager</param>
        public MimeKitDkimSigner(DkimKeyManager keyManager)
        {
            _keyManager = keyManager ?? throw new ArgumentNullException(nameof(keyManager));
        }

        public DkimKeyManager KeyManager => _keyManager;

        /// <summary>
        /// Extract email address safely from any type of address
        /// </summary>
        /// <param name="address">The address to extract from</param>
        /// <returns>The extracted email address or null</returns>
        private string ExtractEmailAddressSafely(InternetAddress address)
        {
            if (address == null)
                return null;

            // Handle specific address types
            if (address is MailboxAddress)
            {
                var mailbox = (MailboxAddress)address;
                return mailbox.Address;
            }
            else if (address is GroupAddress)
            {
                // For group addresses, return the first member with a valid address
                var group = (GroupAddress)address;
                foreach (var member in group.Members)
                {
                    string memberAddress = ExtractEmailAddressSafely(member);
                    if (!string.IsNullOrEmpty(memberAddress))
                    {
                        return memberAddress;
                    }
                }
            }

            // Fallback - log the unknown type for debugging
            string message = $"Unable to extract email from address of type {address.GetType().Name}";
            _log.Warn(message);
            return null;
        }

        /// <summary>
        /// Signs a message with DKIM using MimeKit's DkimSigner
        /// </summary>
        /// <param name="messageStream">The MIME message to sign</param>
        /// <param name="options">DKIM signing options</param>
        /// <returns>Signed message stream</returns>
        public Stream Sign(Stream messageStream, DkimSigningOptions options)
        {
            string message;
            MimeMessage mimeMessage;
            DkimSigner dKimSigner;
            message = "";
            _log.Info($"Message from domain {options?.Domain ?? "null"}");
            // Parameter validation
            if (messageStream == null)
                throw new ArgumentNullException(nameof(messageStream));

            if (options == null)
                throw new ArgumentNullException(nameof(options));

            // Verify the stream is seekable
            if (!messageStream.CanSeek)
            {
                message = "Input stream is not seekable, cannot process for DKIM signing";
                _log.Error(message);
                throw new ArgumentException("Stream must be seekable", nameof(messageStream));
            }

            // Save the original stream position to restore it on error
            long originalPosition = messageStream.Position;

            Stream outputStream;

            try
            {
                // Check if DKIM signing is enabled
                if (!options.Enabled)
                {
                    _log.Warn($"DKiM signing not enabled for domain {options.Domain}");

                    // Reset stream position to start
                    messageStream.Position = originalPosition;
                    return messageStream;
                }

                // Handle cache timeout changes properly
                if (options.KeyCacheTimeout.TotalMinutes > 0)
                {
                    // Only update if different from current timeout 
                    if (options.KeyCacheTimeout.TotalMinutes != _keyManager.KeyCacheTimeout.TotalMinutes)
                    {
                        _keyManager.KeyCacheTimeout = options.KeyCacheTimeout;
                    }
                }

                // Get or create the signer through the DkimSignerFactory
                dKimSigner = _keyManager.DkimSignerFactory(options);

                // Verify that we have a valid DkimSigner
                if (dKimSigner == null)
                {
                    message = $"Failed to load RSA key for domain {options.Domain}, key is null";
                    _log.Error(message);
                    throw new InvalidOperationException("Failed to load RSA private key");
                }

                // Reset stream position to start before loading
                messageStream.Position = 0;

                // Load the MIME message
                mimeMessage = MimeMessage.Load(messageStream);

                // Use the base FormatOptions but ensure quoted parameters
                FormatOptions formatOptions = getFormatOptions();

                // Prepare the message for signing
                mimeMessage.Prepare(EncodingConstraint.EightBit);

                // Get headers to include in signature
                var headersToSign = options.GetHeadersToIncludeInSignature();

                // Sign the message with DKIM
                dKimSigner.Sign(formatOptions, mimeMessage, headersToSign);

                // Log final content type
                _log.Info($"Final content type: {mimeMessage.Body.ContentType.MimeType}");

                // Return the signed message as a stream
                var outputMemoryStream = new MemoryStream();
                mimeMessage.WriteTo(formatOptions, outputMemoryStream);
                outputMemoryStream.Position = 0;
                _log.Info($"Message from domain {options.Domain}. output stream generated length {outputMemoryStream.Length}");
                outputStream = outputMemoryStream;
            }
            catch (Exception ex)
            {
                message = $"Error during DKIM signing: {ex}";
                _log.Error(message);

                try
                {
                    // Reset stream position on error to leave it in a valid state
                    messageStream.Position = originalPosition;
                }
                catch (Exception resetEx)
                {
                    message = $"Error resetting stream position: {resetEx}";
                    _log.Error(message);
                }

                throw;
            }
            return outputStream;
        }

        public Stream NormalizeMimeContent(Stream inputStream)
        {
            if (inputStream == null) { throw new ArgumentNullException(nameof(inputStream)); }
            if (!inputStream.CanSeek)
            {
                throw new ArgumentException("Input stream must be seekable.", nameof(inputStream));
            }
            inputStream.Position = 0;

            var message = MimeMessage.Load(inputStream);
            if (message.Body is MimeKit.Tnef.TnefPart) _log.Info("TNEF message body detected, skipping conversion to preserve original content for DKIM signing");

            var formatOptions = getFormatOptions();

            var ms = new MemoryStream();
            message.WriteTo(formatOptions, ms);
            ms.Position = 0;

            MimeMessage normalized = MimeMessage.Load(ms);

            var final = new MemoryStream();
            normalized.WriteTo(formatOptions, final);
            final.Position = 0;
            return final;
        }

        private FormatOptions getFormatOptions()
        {
            var formatOptions = FormatOptions.Default.Clone();
            formatOptions.AlwaysQuoteParameterValues = true;
            return formatOptions;
        }

        private static readonly ILoggerEx _log = LogManager.GetLogger(typeof(MimeKitDkimSigner).FullName);


        /// <summary>
        /// Validates DKIM configuration without attempting to create headers
        /// </summary>
        /// <param name="options">DKIM signing options</param>
        /// <returns>True if the configuration is valid, otherwise false</returns>
        /// <exception cref="ArgumentNullException">Thrown when options is null</exception>
        public bool HasValidDkimConfiguration(DkimSigningOptions options)
        {
            _log.Debug($"Validating DKIM configuration for domain: {options?.Domain ?? "null"}");

            // Parameter validation
            if (options == null)
            {
                _log.Error("DKIM configuration validation failed: options are null");
                throw new ArgumentNullException(nameof(options));
            }

            // If DKIM is not enabled, we consider the configuration valid
            if (!options.Enabled)
            {
                _log.Debug("DKIM is disabled, considering configuration valid");
                return true;
            }

            // Check for required fields
            if (string.IsNullOrEmpty(options.Domain))
            {
                _log.Warn("DKIM configuration is invalid: Domain is missing");
                return false;
            }

            if (string.IsNullOrEmpty(options.Selector))
            {
                _log.Warn($"DKIM configuration is invalid for domain {options.Domain}: Selector is missing");
                return false;
            }

            if (string.IsNullOrEmpty(options.PrivateKeyStore) || string.IsNullOrEmpty(options.PrivateKeyInfo))
            {
                _log.Warn($"DKIM configuration is invalid for domain {options.Domain}: Private key information is missing");
                return false;
            }

            // Try to get or create the DkimSigner
            try
            {
                _log.Debug($"Attempting to load private key for domain {options.Domain}");
                DkimSigner signer = _keyManager.DkimSignerFactory(options);

                if (signer == null)
                {
                    _log.Warn($"DKIM configuration is invalid for domain {options.Domain}: Failed to load private key");
                    return false;
                }
                _log.Debug($"DKIM configuration for domain {options.Domain} is valid");
                return true;
            }
            catch (Exception ex)
            {
                _log.Debug($"Key validation exception details - " +
                          $"Store: {options.PrivateKeyStore}, " +
                          $"Domain: {options.Domain}, " +
                          $"Selector: {options.Selector}, " +
                          $"Error: {ex.ToString()}");
                return false;
            }
        }
    }
}
