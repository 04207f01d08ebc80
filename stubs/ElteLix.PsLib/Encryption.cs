// Stand-in for PsLib's Encryption: values kept encrypted in configuration files (AES under a key of the library), as Base64.
using System;
using System.Security.Cryptography;
using System.Text;

namespace ElteLix.PsLib
{
    public static class Encryption
    {
        static byte[] Key => SHA256.HashData(Encoding.UTF8.GetBytes("ElteLix.PsLib.Encryption"));

        public static string EncryptData(string plainText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText ?? string.Empty), aes.IV);
                var data = new byte[16 + cipher.Length];
                aes.IV.CopyTo(data, 0);
                cipher.CopyTo(data, 16);
                return Convert.ToBase64String(data);
            }
        }

        public static string DecryptData(string cipherText)
        {
            var data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
            }
        }
    }
}
