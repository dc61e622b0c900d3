/*
 * Turns strings into Base64 AES ciphertext and back. Both methods derive the same 256-bit key and
 * 128-bit IV from the two static strings through Rfc2898DeriveBytes, so decryption works only on
 * text made with the same strings. Encryption runs UTF-8 bytes through the encryptor into Base64,
 * and decryption runs the reverse path but returns an empty string instead of throwing.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Common
{
    public static class Aes
    {
        /// <summary>
        /// Both strings feed key derivation in both methods, so changing either makes earlier
        /// ciphertext decrypt to an empty string.
        /// </summary>
        private static readonly string DefaultSaltKeyString = "<AES_SALT_PLACEHOLDER>";
        private static readonly string DefaultPasswordString = "<AES_PASSWORD_PLACEHOLDER>";
        /// <summary>
        /// Encrypt current string
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string Encrypt_AES(string input)
        {
            byte[] inBytes = Encoding.UTF8.GetBytes(input);
            //----------------------------------->>
            byte[] saltBytes = Encoding.UTF8.GetBytes(DefaultSaltKeyString);
            AesManaged aesManager = new AesManaged();
            Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(DefaultPasswordString, saltBytes);
            // For AesManaged, LegalBlockSizes[0].MaxSize is 128 bits and LegalKeySizes[0].MaxSize
            // is 256 bits, so the key is 32 bytes and the IV is 16.
            aesManager.BlockSize = aesManager.LegalBlockSizes[0].MaxSize;
            aesManager.KeySize = aesManager.LegalKeySizes[0].MaxSize;
            aesManager.Key = key.GetBytes(aesManager.KeySize / 8);
            // GetBytes continues the same derived stream, so the IV is the 16 bytes after the key,
            // and swapping these two calls would change both values.
            aesManager.IV = key.GetBytes(aesManager.BlockSize / 8);
            //----------------------------------->>
            MemoryStream memoryStream = new MemoryStream();
            ICryptoTransform transform = aesManager.CreateEncryptor();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
            cryptoStream.Write(inBytes, 0, inBytes.Length);
            // Close flushes the final padded block, so with the default PKCS7 padding a 5-byte
            // input becomes 16 bytes, or 24 Base64 characters.
            cryptoStream.Close();
            byte[] outBytes = memoryStream.ToArray();
            return Convert.ToBase64String(outBytes);
        }
        /// <summary>
        /// Decrypt current string
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string Decrypt_AES(string input)
        {
            try
            {
                // Encrypt_AES always returns at least 24 characters, so this check rejects only
                // strings that it cannot have produced.
                if (input.Length <= 10)
                {
                    return "";
                }
                byte[] inputBytes = Convert.FromBase64String(input);
                //------------------------------------------------>>
                byte[] saltBytes = Encoding.UTF8.GetBytes(DefaultSaltKeyString);
                AesManaged aesManager = new AesManaged();
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(DefaultPasswordString, saltBytes);
                aesManager.BlockSize = aesManager.LegalBlockSizes[0].MaxSize;
                aesManager.KeySize = aesManager.LegalKeySizes[0].MaxSize;
                aesManager.Key = key.GetBytes(aesManager.KeySize / 8);
                aesManager.IV = key.GetBytes(aesManager.BlockSize / 8);
                //------------------------------------------------>>
                MemoryStream memoryStream = new MemoryStream();
                ICryptoTransform transform = aesManager.CreateDecryptor();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
                cryptoStream.Write(inputBytes, 0, inputBytes.Length);
                cryptoStream.Close();
                byte[] outBytes = memoryStream.ToArray();
                return Encoding.UTF8.GetString(outBytes, 0, outBytes.Length);
            }
            catch
            {
                // A null input, invalid Base64 or a padding failure during decryption all end
                // here.
                return "";
            }
        }
    }
}
