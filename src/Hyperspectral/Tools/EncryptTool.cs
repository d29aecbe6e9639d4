/*
 * Provides string helpers for Base64 text encoding and for AES encryption whose ciphertext travels
 * as Base64. The Base64 pair converts through a chosen Encoding, UTF-8 by default. The AES pair
 * must be given the same key string so Decrypt can reverse Encrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Hyperspectral.Tools
{
    public class EncryptTool
    {
        /// <summary>
        /// base64编码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string Base64Encrypt(string input)
        {
            return Base64Encrypt(input, new UTF8Encoding());
        }

        /// <summary>
        /// base64编码
        /// </summary>
        /// <param name="input"></param>
        /// <param name="encode"></param>
        /// <returns></returns>
        public static string Base64Encrypt(string input, Encoding encode)
        {
            // The same Encoding must be passed to Base64Decrypt, or the recovered text will not
            // match the input.
            return Convert.ToBase64String(encode.GetBytes(input));
        }

        /// <summary>
        /// base64解码
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string Base64Decrypt(string input)
        {
            return Base64Decrypt(input, new UTF8Encoding());
        }

        /// <summary>
        /// base64解码
        /// </summary>
        /// <param name="input"></param>
        /// <param name="encode"></param>
        /// <returns></returns>
        public static string Base64Decrypt(string input, Encoding encode)
        {
            // Convert.FromBase64String throws FormatException when input is not valid Base64.
            return encode.GetString(Convert.FromBase64String(input));
        }

        // 加密
        public static string Encrypt(string plainText, string key)
        {
            using (Aes aes = Aes.Create())
            {
                // AES accepts only 16, 24 or 32 byte keys, so the UTF-8 byte length of key must be
                // one of these or setting Key throws CryptographicException; a 16-character ASCII
                // key, for example, gives AES-128.
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = new byte[16]; // 使用默认的初始化向量（IV）

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (var memoryStream = new MemoryStream())
                {
                    // The writer and crypto stream must be disposed before memoryStream is read,
                    // because disposing flushes the text and writes the final padded block;
                    // reading earlier returns truncated ciphertext.
                    using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    using (var streamWriter = new StreamWriter(cryptoStream))
                    {
                        streamWriter.Write(plainText);
                    }

                    return Convert.ToBase64String(memoryStream.ToArray());
                }
            }
        }

        // 解密
        public static string Decrypt(string cipherText, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = new byte[16]; // 使用默认的初始化向量（IV）

                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                // Decryption needs the same key and IV that Encrypt used; a wrong key or altered
                // text can surface as a CryptographicException while the last block is read.
                using (var memoryStream = new MemoryStream(Convert.FromBase64String(cipherText)))
                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                using (var streamReader = new StreamReader(cryptoStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }
    }
}
