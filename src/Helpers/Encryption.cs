/*
 * Converts a password to Base64 text holding an AES-CBC IV followed by the ciphertext, and
 * converts it back. Both directions use one 32-byte key hashed from a fixed string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Kairos.Helpers
{
    /// <summary>
    /// Cifra y descifra la contraseña guardada en conex.txt (AES, resultado en Base64).
    /// </summary>
    public static class Encryption
    {
        private static readonly byte[] _key = SHA256.HashData(Encoding.UTF8.GetBytes("Ralvenor.conex"));

        public static string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                // Aes.Create generates a fresh IV, so encrypting the same text twice gives
                // different output; null is encrypted as empty text.
                byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText ?? string.Empty), aes.IV);
                byte[] result = new byte[aes.IV.Length + data.Length];
                aes.IV.CopyTo(result, 0);
                data.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        public static string Decrypt(string cipherText)
        {
            // Null or empty input returns an empty string without decoding.
            if (string.IsNullOrEmpty(cipherText)) return string.Empty;
            byte[] all = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                // The first 16 bytes are the IV that Encrypt prepended; the rest is the
                // ciphertext.
                byte[] iv = all[..16];
                return Encoding.UTF8.GetString(aes.DecryptCbc(all[16..], iv));
            }
        }
    }
}
