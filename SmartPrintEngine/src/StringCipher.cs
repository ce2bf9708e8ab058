/*
 * Encrypt draws a fresh 16-byte salt and IV on each call, derives a 256-bit AES key from the fixed
 * pass phrase and that salt with PBKDF2 at 10000 iterations, and returns Base64 of salt, IV and
 * cipher text in that order. Decrypt reads the same layout back, so it needs nothing but the
 * string; the same text gives a different output on each call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SmartPrintEngine
{
    /// <summary>
    /// Encrypts the auth file's text: AES keyed from a pass phrase with a random salt and IV, both
    /// kept in front of the cipher text, all of it Base64.
    /// </summary>
    public static class StringCipher
    {
        private const string PassPhrase = "SmartPrint.AuthData";
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int Iterations = 10000;

        public static string Encrypt(string plainText)
        {
            byte[] salt = RandomBytes(SaltSize);
            byte[] iv = RandomBytes(IvSize);
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);

            using (var aes = CreateAes(salt, iv))
            using (var output = new MemoryStream())
            {
                output.Write(salt, 0, salt.Length);
                output.Write(iv, 0, iv.Length);
                // Disposing the CryptoStream writes the last padded block and closes output;
                // MemoryStream.ToArray still works after the stream is closed.
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    crypto.Write(plainBytes, 0, plainBytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];
            Array.Copy(data, 0, salt, 0, SaltSize);
            Array.Copy(data, SaltSize, iv, 0, IvSize);

            using (var aes = CreateAes(salt, iv))
            using (var decryptor = aes.CreateDecryptor())
            {
                // Cipher text starts at byte 32. For a 5-byte text with the default CBC and PKCS7
                // padding: one 16-byte block, 48 bytes in all, 64 Base64 characters. Input under
                // 32 bytes makes Array.Copy throw, bad Base64 throws FormatException, and a wrong
                // key or damaged data usually throws CryptographicException.
                byte[] plainBytes = decryptor.TransformFinalBlock(data, SaltSize + IvSize, data.Length - SaltSize - IvSize);
                return Encoding.UTF8.GetString(plainBytes);
            }
        }

        private static Aes CreateAes(byte[] salt, byte[] iv)
        {
            var aes = Aes.Create();
            using (var key = new Rfc2898DeriveBytes(PassPhrase, salt, Iterations))
            {
                // 32 bytes gives AES-256.
                aes.Key = key.GetBytes(32);
            }
            aes.IV = iv;
            return aes;
        }

        private static byte[] RandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
