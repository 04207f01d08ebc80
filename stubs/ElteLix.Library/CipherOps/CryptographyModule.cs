// Stand-in for ElteLix.Library.CipherOps' CryptographyModule: AES encryption of text under a key derived from a pass phrase.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElteLix.Library.CipherOps
{
    public static class CryptographyModule
    {
        static readonly byte[] DefaultSalt = Encoding.UTF8.GetBytes("ElteLix.CryptographyModule");

        /// <summary>Base64 of a random IV followed by the AES-CBC cipher text.</summary>
        public static string Encrypt(string plainText, string key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    var plain = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                    var cipher = aes.EncryptCbc(plain, aes.IV);
                    output.Write(cipher, 0, cipher.Length);
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string Decrypt(string cipherText, string key)
        {
            var data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                var iv = new byte[16];
                Array.Copy(data, iv, 16);
                return Encoding.UTF8.GetString(aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), iv));
            }
        }

        /// <summary>The key comes from the pass phrase and the machine master key (when set), cached until MachineRootKey.Clear.</summary>
        static byte[] DeriveKey(string key) =>
            MachineRootKey.DerivedKeys.GetOrAdd(key ?? string.Empty, k =>
                Rfc2898DeriveBytes.Pbkdf2(k, MachineRootKey.MasterKey ?? DefaultSalt, 10000, HashAlgorithmName.SHA256, 32));
    }
}
