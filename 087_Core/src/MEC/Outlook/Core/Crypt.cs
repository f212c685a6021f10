/*
 * Protects stored credentials for the current Windows account. EncryptString turns a SecureString
 * into a string, encrypts its UTF-16 bytes with DPAPI and a fixed entropy, and returns Base64.
 * DecryptString undoes each step in reverse order. The two conversion helpers move text between
 * SecureString and the byte-level API.
 */
using System;
using System.Security.Cryptography;
using MEC.Configuration.Base;
using System.ServiceModel;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

namespace MEC.Outlook.Core
{
    /// <summary>
    /// Encrypt Descrypt utility and native short insecure string conversions
    /// </summary>
    public class Crypt
    {
        /// <summary>
        /// Passed to both Protect and Unprotect, and the two values must match. Changing it makes
        /// every previously stored credential unreadable, so DecryptString returns an empty value
        /// for them.
        /// </summary>
        static byte[] entropy = System.Text.Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        /// <summary>
        /// Encrypts a Secure String
        /// </summary>
        /// <param name="input">SecureString to encript</param>
        /// <returns>Encrypted string in base64</returns>
        public static string EncryptString(SecureString input)
        {
            // CurrentUser scope ties the ciphertext to this Windows account, and another account
            // cannot unprotect it.
            byte[] encryptedData = System.Security.Cryptography.ProtectedData.Protect(
                System.Text.Encoding.Unicode.GetBytes(ToInsecureString(input)),
                entropy,
                DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Decrypts the given string
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <returns></returns>
        public static SecureString DecryptString(string encryptedData)
        {
            try
            {
                byte[] decryptedData = System.Security.Cryptography.ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), entropy, DataProtectionScope.CurrentUser);
                return ToSecureString(System.Text.Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                // Any failure returns an empty SecureString instead of throwing, such as invalid
                // Base64, data from another account or a different entropy. Unlike
                // ToSecureString's result, it is not read-only.
                return new SecureString();
            }
        }

        /// <summary>
        /// Convert pure string to SecureString
        /// </summary>
        /// <param name="input">Pure string to convert</param>
        /// <returns>Secured String</returns>
        public static SecureString ToSecureString(string input)
        {
            SecureString secure = new SecureString();
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }
            // Read-only, so callers cannot append to or clear the returned value.
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// Convert SecureString into a String
        /// </summary>
        /// <param name="input">SecureString to convert</param>
        /// <returns>Pure String</returns>
        public static string ToInsecureString(SecureString input)
        {
            string returnValue = string.Empty;
            // The BSTR is unmanaged memory. The finally block zeroes and frees it even if the
            // conversion throws.
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                returnValue = Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(ptr);
            }
            return returnValue;
        }
    }
}
