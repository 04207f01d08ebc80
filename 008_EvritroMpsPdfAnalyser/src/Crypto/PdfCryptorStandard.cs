/*
 * Decrypts PDF objects protected by the standard password handler, using RC4 or AES depending on
 * the crypt filter method. A constructor collects the encryption parameters, either from an
 * encryption dictionary or passed in directly, and then tests the empty user password. A match
 * stores the derived file key in _userKey and sets IsValid. Each Decrypt call mixes that key with
 * the object number and generation into a per-object key. It then either transforms a byte segment
 * at once or wraps a stream, and it throws unless IsValid is true.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Evritro.Mps.PdfAnalyser.Crypto
{
    [Flags]
    public enum PdfPermission
    {
        Print = 4,
        Modify = 8,
        CopyContent = 16,
        Annotation = 32,
        FillForm = 256,
        CopyForAccessibility = 512,
        AssembleDocument = 1024,
        PrintHiQuality = 2048
    }

    public class PdfCryptorStandard : IPdfCryptor
    {
        /// <summary>
        /// File key derived from a password. It stays null until TryUserPassword finds a match, and
        /// ComputeContextKey needs it set.
        /// </summary>
        protected byte[] _userKey;
        /// <summary>
        /// Fills passwords out to 32 bytes in PadPassword. For revision 2 or lower it is also the
        /// plaintext whose RC4 encryption is compared against /U.
        /// </summary>
        protected static byte[] Padding = new byte[32]
        {
            40, 191, 78, 94, 78, 117, 138, 65, 100, 0,
            78, 86, byte.MaxValue, 250, 1, 8, 46, 46, 0, 182,
            208, 104, 62, 128, 47, 12, 169, 254, 100, 83,
            105, 122
        };

        public string Filter { get; }
        public int Algorithm { get; }
        public int KeyLengthInBits { get; }
        public byte[] OwnerKeyHash { get; }
        public byte[] UserKeyHash { get; }
        public int Revision { get; }
        public int Permission { get; }
        /// <summary>
        /// Only the bits in mask 3900 survive; all other bits of /P are dropped.
        /// </summary>
        public PdfPermission PdfPermissions => (PdfPermission)(Permission & 3900);
        public byte[] DocumentId { get; }
        public bool EncryptMetadata { get; }
        public string V4CryptFilterMethod { get; }

        public bool IsValid { get; }

        public PdfCryptorStandard(PdfDictionaryObject dict, byte[] firstDocumentId)
        {
            // With no dictionary or ID every property keeps its default, so IsValid is false and
            // both Decrypt methods throw.
            if (dict == null || firstDocumentId == null)
                return;
            Filter = dict.GetItemAsName("/Filter");
            // Missing entries fall back to V 1, a 40-bit key, revision 0 and permissions 0.
            Algorithm = dict.GetItemAsInteger("/V") ?? 1;
            KeyLengthInBits = dict.GetItemAsInteger("/Length") ?? 40;
            OwnerKeyHash = (dict.GetItem("/O") as PdfStringObject)?.HexBytes;
            UserKeyHash = (dict.GetItem("/U") as PdfStringObject)?.HexBytes;
            Revision = dict.GetItemAsInteger("/R") ?? 0;
            Permission = dict.GetItemAsInteger("/P") ?? 0;
            DocumentId = firstDocumentId;
            EncryptMetadata = true;
            // The crypt filter method and /EncryptMetadata are read only for V 4. Other versions
            // keep a null method, which means RC4, and encrypted metadata.
            if (Algorithm == 4)
            {
                // If /CF or /StdCF is missing, the lookup yields null and the method stays null.
                var pdfObject = (dict.GetItem("/CF") as PdfDictionaryObject)
                    ?.FirstOrDefault(x => x.Key.Name == "/StdCF").Value;
                V4CryptFilterMethod =
                    (pdfObject as PdfDictionaryObject)?.GetItemAsName("/CFM");
                EncryptMetadata = (dict.GetItem("/EncryptMetadata") as PdfBooleanObject)?.Value ?? true;
            }

            // Valid only if the empty user password matches /U and the filter method is null, /V2
            // or /AESV2. Any other /CFM leaves IsValid false.
            IsValid = TryUserPassword("") && (V4CryptFilterMethod == null || V4CryptFilterMethod == "/V2" ||
                                              V4CryptFilterMethod == "/AESV2");
        }

        public PdfCryptorStandard(int V, int Length, byte[] O, byte[] U, int R, int P, byte[] ID)
        {
            Filter = "/Standard";
            Algorithm = V;
            KeyLengthInBits = Length;
            OwnerKeyHash = O;
            UserKeyHash = U;
            Revision = R;
            Permission = P;
            DocumentId = ID;
            EncryptMetadata = true;
            // V4CryptFilterMethod is never set here, so RC4 is used and the key derivation does
            // not append the four 0xFF bytes.
            IsValid = TryUserPassword("");
        }

        public override string ToString()
        {
            return $"{Filter} Permission:{PdfPermissions} IsValid:{IsValid}";
        }

        public byte[] Decrypt(int objectId, int objectGeneration, ArraySegment<byte> data)
        {
            if (!IsValid)
                throw new InvalidOperationException("PdfCryptorStandard.Decrypt - Cannot decrypt protected info.");
            if (data.Array == null)
                throw new ArgumentException("data.Array cannot be null");
            var contextKey = ComputeContextKey(objectId, objectGeneration, UseAes);
            if (UseAes)
            {
                // AES data begins with a 16-byte IV and the rest is ciphertext.
                // TransformFinalBlock removes the PKCS7 padding that Aes.Create uses by default.
                var iv = data.Take(16).ToArray();
                using (var aes = Aes.Create())
                using (var cryptoTransform = aes.CreateDecryptor(contextKey, iv))
                {
                    return cryptoTransform.TransformFinalBlock(data.Array, data.Offset + 16, data.Count - 16);
                }
            }

            // RC4 runs over exactly the segment's range, and the same transform serves for
            // decryption.
            return new RC4(contextKey).EncryptToBytes(data.Array, data.Offset, data.Count);
        }

        public Stream Decrypt(int objectId, int objectGeneration, Stream stream)
        {
            if (!IsValid)
                throw new InvalidOperationException("PdfCryptorStandard.Decrypt - Cannot decrypt protected info.");
            var contextKey = ComputeContextKey(objectId, objectGeneration, UseAes);
            if (UseAes)
            {
                // The Aes instance is handed to AesDecryptStream, which disposes it, so it is not
                // wrapped in a using block here.
                var aes = Aes.Create();
                aes.Key = contextKey;
                // Consumes the 16-byte IV at the head of the stream so decryption starts at the
                // ciphertext.
                aes.IV = stream.ReadAllBytes(16);
                return new AesDecryptStream(stream, aes);
            }

            // RC4 output is fully buffered. The source is read in 1 KB chunks and decrypted in
            // place, and one RC4 instance carries its keystream across chunks so the result equals
            // a single pass.
            var memoryStream = new MemoryStream();
            var buffer = new byte[1024];
            var rC4 = new RC4(contextKey);
            while (true)
            {
                int count = stream.Read(buffer, 0, buffer.Length);
                if (count != 0)
                {
                    rC4.Encrypt(buffer, 0, count);
                    memoryStream.Write(buffer, 0, count);
                }
                else
                {
                    break;
                }
            }

            // Rewound so the caller reads the plaintext from its start.
            memoryStream.Position = 0L;
            return memoryStream;
        }

        /// <summary>
        /// Takes MD5 of the file key, the first three bytes BitConverter gives for the object
        /// number and the first two for the generation (low-order first on little-endian hosts),
        /// plus ASCII "sAlT" for AES. The hash is cut to the file-key length plus 5, capped at 16.
        /// A 5-byte key gives 10 bytes and a 16-byte key gives 16.
        /// </summary>
        private byte[] ComputeContextKey(int objectId, int objectGeneration, bool forAes)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(_userKey
                    .Concat(BitConverter.GetBytes(objectId).Take(3))
                    .Concat(BitConverter.GetBytes(objectGeneration).Take(2))
                    .Concat(forAes ? "sAlT".Select(x => (byte)x) : new byte[0]).ToArray()).Take(
                    Math.Min(_userKey.Length + 5, 16)).ToArray();
            }
        }

        /// <summary>
        /// MD5 runs over the padded password, /O, the four bytes of /P, the document ID, and four
        /// 0xFF bytes only when metadata is unencrypted. From revision 3 on, the first n bytes are
        /// rehashed 50 times, where n is KeyLengthInBits / 8. For example, /Length 128 yields 16
        /// bytes and 40 yields 5. A null /O or ID throws.
        /// </summary>
        internal byte[] CalculateUserKey(string password = null)
        {
            using (var md5 = MD5.Create())
            {
                byte[] paddedPassword = PadPassword(password);
                md5.TransformBlock(paddedPassword, 0, paddedPassword.Length, null, 0);
                md5.TransformBlock(OwnerKeyHash, 0, OwnerKeyHash.Length, null, 0);
                md5.TransformBlock(BitConverter.GetBytes(Permission), 0, 4, null, 0);
                md5.TransformBlock(DocumentId, 0, DocumentId.Length, null, 0);
                md5.TransformBlock(BitConverter.GetBytes(-1), 0, EncryptMetadata ? 0 : 4, null, 0);
                md5.TransformFinalBlock(new byte[0], 0, 0);
                var hash = md5.Hash;
                int length = KeyLengthInBits / 8;
                for (int i = 0; i < 50 && Revision >= 3; ++i)
                {
                    md5.Initialize();
                    hash = md5.ComputeHash(hash.Take(length).ToArray());
                }

                return hash.Take(length).ToArray();
            }
        }

        /// <summary>
        /// Revision 2 or lower returns RC4 of Padding under the file key. Later revisions take MD5
        /// of the padded password and ID, then apply 20 RC4 passes keyed by the file key XORed with
        /// 0 through 19. TryUserPassword passes a null password, so the hash covers Padding alone.
        /// </summary>
        internal byte[] CalculateUserKeyHash_First16Bytes(string password = null, byte[] userKey = null)
        {
            if (Revision <= 2)
            {
                userKey = userKey ?? CalculateUserKey(password);
                return new RC4(userKey).EncryptToBytes(Padding).Take(16).ToArray();
            }

            using (var md5 = MD5.Create())
            {
                userKey = userKey ?? CalculateUserKey(password);
                var paddedPassword = PadPassword(password);
                var hash = md5.ComputeHash(paddedPassword.Concat(DocumentId).ToArray());
                int round = 0;
                while (round < 20)
                {
                    // ToArray runs at once, so each pass uses the current round value captured by
                    // the lambda.
                    new RC4(userKey.Select(x => (byte)(x ^ round)).ToArray()).Encrypt(hash);
                    round++;
                }

                return hash;
            }
        }

        /// <summary>
        /// Any exception, such as a null /O, /U or ID, is swallowed and counts as no match. The
        /// result reports whether _userKey is set.
        /// </summary>
        internal bool TryUserPassword(string password)
        {
            try
            {
                var userKey = CalculateUserKey(password);
                if (CalculateUserKeyHash_First16Bytes(null, userKey).SequenceEqual(UserKeyHash.Take(16)))
                    _userKey = userKey;
            }
            catch
            {
            }

            return _userKey != null;
        }

        /// <summary>
        /// Each char keeps only its low byte, and the result is always 32 bytes. For example, "abc"
        /// gives 3 bytes plus the first 29 of Padding, null or empty gives Padding itself, and
        /// input longer than 32 characters is cut.
        /// </summary>
        internal static byte[] PadPassword(string password)
        {
            int length = password?.Length ?? 0;
            return (password ?? "").Select(x => (byte)x).Concat(Padding.Take(Math.Max(0, 32 - length))).Take(32).ToArray();
        }

        /// <summary>
        /// Only /AESV2 selects AES, while a null or /V2 method means RC4.
        /// </summary>
        private bool UseAes => V4CryptFilterMethod == "/AESV2";

        /// <summary>
        /// CryptoStream that owns the Aes. CreateDecryptor picks up the Key and IV already set, and
        /// disposal closes the base stream before disposing the Aes.
        /// </summary>
        private class AesDecryptStream : CryptoStream
        {
            private readonly Aes _aes;

            public AesDecryptStream(Stream stream, Aes aes)
                : base(stream, aes.CreateDecryptor(), CryptoStreamMode.Read)
            {
                _aes = aes;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                    _aes.Dispose();
            }
        }
    }
}
