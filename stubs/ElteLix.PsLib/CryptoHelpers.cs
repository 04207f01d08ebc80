// Stand-in for PsLib's CryptoHelpers: files holding an object encrypted (AES-GCM, JSON inside) under a key of the machine.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ElteLix.PsLib
{
    public static class CryptoHelpers
    {
        static byte[] Key => Rfc2898DeriveBytes.Pbkdf2(Environment.MachineName, Encoding.UTF8.GetBytes("ElteLix.PsLib.CryptoHelpers"), 10000, HashAlgorithmName.SHA256, 32);

        public static void SaveEncryptedFile<T>(string path, T value)
        {
            var plain = JsonSerializer.SerializeToUtf8Bytes(value);
            var nonce = RandomNumberGenerator.GetBytes(12);
            var cipher = new byte[plain.Length];
            var tag = new byte[16];
            using (var aes = new AesGcm(Key, 16))
                aes.Encrypt(nonce, plain, cipher, tag);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var file = File.Create(path))
            {
                file.Write(nonce);
                file.Write(tag);
                file.Write(cipher);
            }
        }

        /// <summary>The object in the file; a file that was not written on this machine, or was changed, throws.</summary>
        public static T LoadEncryptedFile<T>(string path)
        {
            var data = File.ReadAllBytes(path);
            var plain = new byte[data.Length - 28];
            using (var aes = new AesGcm(Key, 16))
                aes.Decrypt(data.AsSpan(0, 12), data.AsSpan(28), data.AsSpan(12, 16), plain);
            return JsonSerializer.Deserialize<T>(plain);
        }

        /// <summary>The public part (XML) of an RSA private key given as XML.</summary>
        public static string ExtractPublicKey(string privateKeyXml)
        {
            using (var rsa = RSA.Create())
            {
                rsa.FromXmlString(privateKeyXml);
                return rsa.ToXmlString(false);
            }
        }
    }
}
