/*
 * Contract for encrypting strings or bytes into EncryptedData and decrypting back to bytes or a
 * string.
 */
using UnicornAuthorization.Models;

namespace UnicornAuthorization.Helpers
{
    public interface IDataProtector
    {
        EncryptedData Protect(string data);
        EncryptedData Protect(byte[] data);
        byte[] Unprotect(EncryptedData protectedData);
        string UnprotectString(EncryptedData protectedData);
    }
}
