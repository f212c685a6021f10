using System.Security.Cryptography;

namespace MEC
{
	/// <summary>
	/// Protects data with the system's data protection (DPAPI on Windows; Mono keeps the keys in the user's or the
	/// machine's key store), for secrets the auto-update driver keeps. Store picks whose key protects the data.
	/// </summary>
	public class DataProtector
	{
		public enum Store { USE_MACHINE_STORE = 1, USE_USER_STORE }

		private readonly DataProtectionScope m_scope;

		public DataProtector(Store store)
		{
			m_scope = store == Store.USE_MACHINE_STORE ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
		}

		public byte[] Encrypt(byte[] plainText, byte[] optionalEntropy)
		{
			return ProtectedData.Protect(plainText, optionalEntropy, m_scope);
		}

		public byte[] Decrypt(byte[] cipherText, byte[] optionalEntropy)
		{
			return ProtectedData.Unprotect(cipherText, optionalEntropy, m_scope);
		}
	}
}
