using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MEC.ExInfoStore
{
    class EncDec
    {
        public static string Encrypt(string plainText,
        string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // making initial vector into ascii array of bytes.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);

            //to be used for salt encoding
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF-8-encoded characters.
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // make our passphrase into a hashed byte key
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            //convert the hashed bytes into a key of keySize bits
            byte[] keyBytes = password.GetBytes(keySize / 8);

            //make a new secure key using our initBytes and our finalKey
            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;

            //assign our information to an encryptor
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            //push the plaintext through the crypto stream into the memory stream
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            //this next line is what actually does the writing/encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            //get it flushed out and assign it to a string
            cryptoStream.FlushFinalBlock();
            byte[] cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            string cipherText = Convert.ToBase64String(cipherTextBytes);

            //return
            return cipherText;
        }

        public static string Decrypt(string cipherText,
        string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // making initial vector into ascii array of bytes.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);

            //to be used for salt encoding
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            // make our passphrase into a hashed byte key
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            //convert the hashed bytes into a key of keySize bits
            byte[] keyBytes = password.GetBytes(keySize / 8);

            //make a new secure key using our initBytes and our finalKey
            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;

            //assign our information to a decryptor
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            //pull the ciphertext from the memory stream through the crypto stream
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            //setting up a byte array whose size is based on the length of the ciphertext we decrypted
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            //long winded to make it more readily understandable
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();

            //turn our temp byte array into a string
            string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

            //return
            return plainText;
        }
    }
}
