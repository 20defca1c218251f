using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Evvavan.Model.Extensions
{
    /// <summary>
    /// AES encryption of short texts with a key derived from a pass phrase. The random salt and IV
    /// are stored in front of the cipher text, and the whole is returned as base64.
    /// </summary>
    public static class StringCipher
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int Iterations = 10000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            var salt = new byte[SaltSize];
            var iv = new byte[IvSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
                random.GetBytes(iv);
            }

            using (var aes = CreateAes(passPhrase, salt, iv))
            using (var stream = new MemoryStream())
            {
                stream.Write(salt, 0, salt.Length);
                stream.Write(iv, 0, iv.Length);
                using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Throws a CryptographicException for a wrong pass phrase or damaged cipher text, and a
        /// FormatException for text that is not base64.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase)
        {
            var data = Convert.FromBase64String(cipherText);
            if (data.Length < SaltSize + IvSize)
            {
                throw new CryptographicException("Cipher text is too short.");
            }
            var salt = new byte[SaltSize];
            var iv = new byte[IvSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);

            using (var aes = CreateAes(passPhrase, salt, iv))
            using (var decryptor = aes.CreateDecryptor())
            {
                var plain = decryptor.TransformFinalBlock(data, SaltSize + IvSize, data.Length - SaltSize - IvSize);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes CreateAes(string passPhrase, byte[] salt, byte[] iv)
        {
            using (var keyBytes = new Rfc2898DeriveBytes(passPhrase, salt, Iterations, HashAlgorithmName.SHA256))
            {
                var aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = keyBytes.GetBytes(32);
                aes.IV = iv;
                return aes;
            }
        }
    }
}
