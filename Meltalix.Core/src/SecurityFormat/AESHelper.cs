using System;
using System.Security.Cryptography;
using System.Text;

namespace Meltalix.Core.SecurityFormat
{
    /// <summary>
    /// Token format: Base64 of a 16-byte IV followed by the AES-256-CBC cipher text (PKCS7
    /// padding) of the UTF-8 plain text. The AES key is the SHA-256 of the UTF-8 key string.
    /// </summary>
    public class AESHelper
    {
        public static string AESDecrypt(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                byte[] iv = new byte[16];
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                aes.IV = iv;
                byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, iv.Length, data.Length - iv.Length), iv, PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
