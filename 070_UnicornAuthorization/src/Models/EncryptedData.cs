/*
 * Ciphertext together with its random entropy; decrypting needs both.
 */
namespace UnicornAuthorization.Models
{
    public class EncryptedData
    {
        public byte[] Data { get; set; }

        public byte[] Entropy { get; set; }
    }
}
