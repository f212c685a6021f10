/*
 * Encrypts strings and byte arrays with Windows DPAPI in machine scope and decrypts them again.
 * Strings are converted with UTF-8 in both directions, and null input gives null output at every
 * entry point.
 */
using System.Security.Cryptography;
using System.Text;
using UnicornAuthorization.Models;

namespace UnicornAuthorization.Helpers
{
    public class DataProtector : IDataProtector
    {
        public EncryptedData Protect(string data)
        {
            if (data == null) { return null; }
            return Protect(Encoding.UTF8.GetBytes(data));
        }

        public EncryptedData Protect(byte[] data)
        {
            if (data == null) { return null; }

            // Every call creates fresh 20-byte random entropy and stores it next to the
            // ciphertext; decrypting requires that same entropy, so Data and Entropy must always
            // be kept together.
            byte[] entropy = new byte[20];

            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(entropy);
            }

            return new EncryptedData
            {
                Data = ProtectedData.Protect(data, entropy, DataProtectionScope.LocalMachine),
                Entropy = entropy
            };
        }

        public byte[] Unprotect(EncryptedData protectedData)
        {
            if (protectedData == null) { return null; }

            // LocalMachine scope means the data can be decrypted only on the machine that
            // encrypted it.
            return ProtectedData.Unprotect(protectedData.Data, protectedData.Entropy, DataProtectionScope.LocalMachine);
        }

        public string UnprotectString(EncryptedData protectedData)
        {
            if (protectedData == null) { return null; }

            var data = Unprotect(protectedData);

            return Encoding.UTF8.GetString(data);
        }
    }
}
