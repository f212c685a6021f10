using System.IO;

namespace MailEssentials.Dkim
{
    /// <summary>
    /// Interface for DKIM signing services
    /// </summary>
    public interface IDkimSigner
    {
        /// <summary>
        /// Sign a message with DKIM
        /// </summary>
        /// <param name="messageStream">The message stream to sign</param>
        /// <param name="options">DKIM signing options</param>
        /// <returns>Signed message stream</returns>
        Stream Sign(Stream messageStream, DkimSigningOptions options);

        /// <summary>
        /// Validates if the DKIM configuration is valid
        /// </summary>
        /// <param name="options">DKIM options</param>
        /// <returns>True if the configuration is valid, otherwise false</returns>
        bool HasValidDkimConfiguration(DkimSigningOptions options);
        bool SupportsRelaxedRelaxedCanonicalization { get; }
    }
}
