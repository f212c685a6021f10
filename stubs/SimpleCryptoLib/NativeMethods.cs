// Stands in for the product's native crypto library (exports SimpleEncryptW / SimpleDecryptW) that
// FenvoDex.LANDETROCrypto calls; that library is not available here and its algorithm is unknown.
// What it really does: encrypts a string with a key into a printable string and back, with the same
// calling contract as the native exports (0 = success, a null buffer asks for the size in characters,
// a Win32 error code otherwise). Here: AES-256-CBC, key and IV from PBKDF2 over the key with a random
// 8-byte salt, result Base64(salt + cipher text). Values stored by the real library do not decrypt.
using System;
using System.Security.Cryptography;
using System.Text;

namespace SimpleCryptoLib
{
	public static class NativeMethods
	{
		const uint ERROR_INVALID_DATA = 13;
		const uint ERROR_INVALID_PARAMETER = 87;
		const uint ERROR_INSUFFICIENT_BUFFER = 122;

		public static uint SimpleEncryptW(string szKey, string szData, StringBuilder szEncryptedData, out uint cchDataSize)
		{
			cchDataSize = 0;
			if (szKey == null || szData == null)
				return ERROR_INVALID_PARAMETER;
			byte[] salt = new byte[8];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(salt);
			byte[] cipher;
			using (SymmetricAlgorithm aes = CreateAes(szKey, salt))
			using (ICryptoTransform enc = aes.CreateEncryptor())
			{
				byte[] plain = Encoding.UTF8.GetBytes(szData);
				cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
			}
			byte[] all = new byte[salt.Length + cipher.Length];
			Buffer.BlockCopy(salt, 0, all, 0, salt.Length);
			Buffer.BlockCopy(cipher, 0, all, salt.Length, cipher.Length);
			return Output(Convert.ToBase64String(all), szEncryptedData, out cchDataSize);
		}

		public static uint SimpleDecryptW(string szKey, string szEncryptedData, StringBuilder szData, out uint cchDataSize)
		{
			cchDataSize = 0;
			if (szKey == null || szEncryptedData == null)
				return ERROR_INVALID_PARAMETER;
			string plain;
			try
			{
				byte[] all = Convert.FromBase64String(szEncryptedData);
				if (all.Length < 8 + 16)
					return ERROR_INVALID_DATA;
				byte[] salt = new byte[8];
				Buffer.BlockCopy(all, 0, salt, 0, salt.Length);
				using (SymmetricAlgorithm aes = CreateAes(szKey, salt))
				using (ICryptoTransform dec = aes.CreateDecryptor())
					plain = Encoding.UTF8.GetString(dec.TransformFinalBlock(all, salt.Length, all.Length - salt.Length));
			}
			catch (FormatException)
			{
				return ERROR_INVALID_DATA;
			}
			catch (CryptographicException)
			{
				return ERROR_INVALID_DATA;
			}
			return Output(plain, szData, out cchDataSize);
		}

		static SymmetricAlgorithm CreateAes(string key, byte[] salt)
		{
			using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(key), salt, 1000))
			{
				SymmetricAlgorithm aes = Aes.Create();
				aes.Mode = CipherMode.CBC;
				aes.Padding = PaddingMode.PKCS7;
				aes.Key = kdf.GetBytes(32);
				aes.IV = kdf.GetBytes(16);
				return aes;
			}
		}

		// Like the native export: the size in characters without the terminator; the text only when the
		// buffer can hold it with the terminator.
		static uint Output(string result, StringBuilder buffer, out uint cchDataSize)
		{
			cchDataSize = (uint)result.Length;
			if (buffer == null)
				return 0;
			if (buffer.Capacity < result.Length + 1)
				return ERROR_INSUFFICIENT_BUFFER;
			buffer.Length = 0;
			buffer.Append(result);
			return 0;
		}
	}
}
