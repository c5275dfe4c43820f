/*
 * Encrypts and decrypts strings with AES, returning cipher text as Base64. Key and IV are derived
 * from a fixed pass phrase and salt, so every call uses the same pair, and equal plain texts
 * always give equal cipher texts.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelreVo.Common
{
    /// <summary>
    /// Symmetric encryption of the values kept in the registry and the client database (AES, Base64 text)
    /// </summary>
    public static class SecurityHandler
    {
        private const string PassPhrase = "SelviNix.TelreVo.SecurityHandler";
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("SelviNix-Salt-01");

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            // PBKDF2 with 1000 iterations. The IV comes from the next 16 bytes of the same derived
            // stream after the 32-byte key, so swapping the two GetBytes calls would change both
            // and stop existing values from decrypting.
            using (var keyBytes = new Rfc2898DeriveBytes(PassPhrase, Salt, 1000))
            {
                aes.Key = keyBytes.GetBytes(32);
                aes.IV = keyBytes.GetBytes(16);
            }
            return aes;
        }

        public static string Encrypt(string plainText)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                // Null encrypts like an empty string: padding makes it one 16-byte block, which is
                // 24 Base64 characters.
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
        }

        public static string Decrypt(string cipherText)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipherBytes = Convert.FromBase64String(cipherText ?? string.Empty);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }
    }
}
