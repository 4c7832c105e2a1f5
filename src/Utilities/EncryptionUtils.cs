/*
 * Turns text into Base64 ciphertext and back; both directions go through Transform, which builds a
 * fresh AES object per call with the same key and IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Utilities
{
    // Keeps a password out of a settings file in clear: AES with a key held in the code, as Base64 text.
    public static class EncryptionUtils
    {
        /// <summary>
        /// A SHA-256 digest is 32 bytes, so this is a 256-bit AES key.
        /// </summary>
        private static readonly byte[] KEY = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Utilities.EncryptionUtils"));

        public static string Encrypt(string text)
        {
            if (text == null) return null;
            var bytes = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(Transform(aes => aes.CreateEncryptor(), bytes));
        }

        public static string Decrypt(string text)
        {
            if (text == null) return null;
            // Text that is not Base64 makes Convert.FromBase64String throw FormatException.
            return Encoding.UTF8.GetString(Transform(aes => aes.CreateDecryptor(), Convert.FromBase64String(text)));
        }

        private static byte[] Transform(Func<Aes, ICryptoTransform> create, byte[] bytes)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = KEY;
                aes.IV = new byte[16];
                using (var transform = create(aes))
                {
                    // The default PKCS7 padding fills whole 16-byte blocks: a 5-byte text gives 16
                    // bytes, or 24 Base64 characters.
                    return transform.TransformFinalBlock(bytes, 0, bytes.Length);
                }
            }
        }
    }
}
