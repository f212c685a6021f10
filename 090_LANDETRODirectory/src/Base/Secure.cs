using System;
using System.Security.Cryptography;
using System.Text;

namespace LANDETRO.Directory.Base
{
    /// <summary>
    /// Secures DirectoryEntry objects 
    /// </summary> 
	public class Secure
	{
        private const string Pepper = "PEPPER_PLACEHOLDER";  //used as salt as well all hashed passwords
        private static SHA256Managed sha256 = new SHA256Managed();

        /// <summary>
		/// Hash the password using the SHA256 hash algorithm
		/// </summary>
		/// <param name="pw">user password</param>
		/// <returns>The SHA256 computed hash for the provided password input</returns>
        public static string SecurePassword(string pw, string salt)
        {
            byte[] pbuff;
            lock (sha256)
            {
                pbuff = sha256.ComputeHash(Encoding.ASCII.GetBytes(pw + salt + Pepper));
            }
            string hashedPW = Convert.ToBase64String(pbuff);

            return hashedPW;
        }
	}
}
