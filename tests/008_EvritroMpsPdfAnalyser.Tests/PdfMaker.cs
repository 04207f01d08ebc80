using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Evritro.Mps.PdfAnalyser.Tests
{
    /// <summary>
    /// Writes small PDF files: catalog 1, pages 2, info 3, then a page and its content stream per page;
    /// optionally encrypted with the standard security handler (RC4 40-bit, or AESV2).
    /// </summary>
    internal sealed class PdfMaker
    {
        private static readonly byte[] Padding =
        {
            40, 191, 78, 94, 78, 117, 138, 65, 100, 0, 78, 86, 255, 250, 1, 8,
            46, 46, 0, 182, 208, 104, 62, 128, 47, 12, 169, 254, 100, 83, 105, 122,
        };

        private static readonly byte[] DocumentId = Enumerable.Range(1, 16).Select(x => (byte)x).ToArray();
        private static readonly byte[] OwnerHash = Enumerable.Range(100, 32).Select(x => (byte)x).ToArray();

        public string MediaBox = "[0 0 595 842]";
        public bool Compress;
        public bool ObjectStreams; // PDF 1.5 layout: dictionaries in an object stream, an xref stream instead of the table
        public string Encryption; // null, "RC4" or "AESV2"
        public string UserPassword = "";
        public int Permissions = -4;
        public string ExtraObject; // object 4, the pages' XObject /X1; the pages follow it
        public string PageEntries = ""; // more entries of each page dictionary

        private byte[] _key;

        public byte[] Build(params string[] pageContents)
        {
            var firstPage = ExtraObject == null ? 4 : 5;
            var encryptDictionary = Encryption == null ? null : EncryptDictionary();
            var objects = new List<byte[]>
            {
                Latin1("<< /Type /Catalog /Pages 2 0 R >>"),
                Latin1($"<< /Type /Pages /Count {pageContents.Length} /MediaBox {MediaBox} /Kids [" +
                       string.Join(" ", pageContents.Select((_, i) => $"{firstPage + 2 * i} 0 R")) + "] >>"),
                Concat(Latin1("<< /Producer "), StringObject(3, "TestProducer"), Latin1(" /Creator "), StringObject(3, "TestCreator"), Latin1(" >>")),
            };
            if (ExtraObject != null) objects.Add(Latin1(ExtraObject));

            for (var i = 0; i < pageContents.Length; i++)
            {
                var number = firstPage + 2 * i;
                var resources = ExtraObject == null ? "" : "/Resources << /XObject << /X1 4 0 R >> >> ";
                objects.Add(Latin1($"<< /Type /Page /Parent 2 0 R /Contents {number + 1} 0 R {PageEntries}{resources}>>"));
                objects.Add(StreamObject(number + 1, Latin1(pageContents[i])));
            }

            var trailer = $"/Size {objects.Count + 1} /Root 1 0 R /Info 3 0 R";
            if (Encryption != null)
            {
                objects.Add(Latin1(encryptDictionary));
                trailer += $" /Encrypt {objects.Count} 0 R /ID [<{Hex(DocumentId)}> <{Hex(DocumentId)}>]";
            }

            if (ObjectStreams) return BuildWithObjectStreams(objects);

            var file = new MemoryStream();
            Write(file, Latin1("%PDF-1.6\n%\u00e2\u00e3\u00cf\u00d3\n"));
            var offsets = new List<long>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(file.Position);
                Write(file, Latin1($"{i + 1} 0 obj\n"), objects[i], Latin1("\nendobj\n"));
            }

            var xref = file.Position;
            Write(file, Latin1($"xref\n0 {objects.Count + 1}\n0000000000 65535 f\r\n" +
                               string.Concat(offsets.Select(o => $"{o:0000000000} 00000 n\r\n")) +
                               $"trailer\n<< {trailer} >>\nstartxref\n{xref}\n%%EOF\n"));
            return file.ToArray();
        }

        private static byte[] BuildWithObjectStreams(List<byte[]> objects)
        {
            var packed = Enumerable.Range(1, objects.Count).Where(n => !Encoding.Latin1.GetString(objects[n - 1]).Contains("stream")).ToList();
            var header = new StringBuilder();
            var body = new MemoryStream();
            foreach (var n in packed)
            {
                header.Append($"{n} {body.Length} ");
                Write(body, objects[n - 1], Latin1("\n"));
            }

            int objectStream = objects.Count + 1, xrefStream = objects.Count + 2;
            var entries = new List<byte[]> { Entry(0, 0, 0) };
            var file = new MemoryStream();
            Write(file, Latin1("%PDF-1.6\n"));
            for (var n = 1; n <= objects.Count; n++)
            {
                if (packed.Contains(n))
                {
                    entries.Add(Entry(2, objectStream, packed.IndexOf(n)));
                    continue;
                }

                entries.Add(Entry(1, (int)file.Position, 0));
                Write(file, Latin1($"{n} 0 obj\n"), objects[n - 1], Latin1("\nendobj\n"));
            }

            var data = Concat(Latin1(header.ToString()), body.ToArray());
            entries.Add(Entry(1, (int)file.Position, 0));
            Write(file, Latin1($"{objectStream} 0 obj\n<< /Type /ObjStm /N {packed.Count} /First {header.Length} /Length {data.Length} >>\nstream\n"),
                data, Latin1("\nendstream\nendobj\n"));

            var xref = file.Position;
            entries.Add(Entry(1, (int)xref, 0));
            var table = Concat(entries.ToArray());
            Write(file, Latin1($"{xrefStream} 0 obj\n<< /Type /XRef /Size {xrefStream + 1} /W [1 4 2] /Root 1 0 R /Info 3 0 R /Length {table.Length} >>\nstream\n"),
                table, Latin1($"\nendstream\nendobj\nstartxref\n{xref}\n%%EOF\n"));
            return file.ToArray();
        }

        private static byte[] Entry(int type, int field2, int field3)
            => new[] { (byte)type, (byte)(field2 >> 24), (byte)(field2 >> 16), (byte)(field2 >> 8), (byte)field2, (byte)(field3 >> 8), (byte)field3 };

        private string EncryptDictionary()
        {
            var aes = Encryption == "AESV2";
            var revision = aes ? 4 : 2;
            var keyLength = aes ? 16 : 5;

            using var md5 = MD5.Create();
            var key = md5.ComputeHash(Pad(UserPassword).Concat(OwnerHash).Concat(BitConverter.GetBytes(Permissions)).Concat(DocumentId).ToArray())
                .Take(keyLength).ToArray();
            for (var i = 0; i < 50 && revision >= 3; i++)
                key = md5.ComputeHash(key).Take(keyLength).ToArray();

            byte[] userHash;
            if (revision == 2)
            {
                userHash = Rc4(key, Padding);
            }
            else
            {
                userHash = md5.ComputeHash(Padding.Concat(DocumentId).ToArray());
                for (var round = 0; round < 20; round++)
                    userHash = Rc4(key.Select(x => (byte)(x ^ round)).ToArray(), userHash);
                userHash = userHash.Concat(new byte[16]).ToArray();
            }

            _key = key;
            var common = $"/Filter /Standard /O <{Hex(OwnerHash)}> /U <{Hex(userHash)}> /P {Permissions}";
            return aes
                ? $"<< {common} /V 4 /R 4 /Length 128 /CF << /StdCF << /CFM /AESV2 /Length 16 >> >> /StmF /StdCF /StrF /StdCF >>"
                : $"<< {common} /V 1 /R 2 /Length 40 >>";
        }

        private byte[] StringObject(int number, string text)
        {
            if (Encryption == null) return Latin1($"({text})");
            return Latin1($"<{Hex(Encrypt(number, Latin1(text)))}>");
        }

        private byte[] StreamObject(int number, byte[] data)
        {
            var filter = "";
            if (Compress)
            {
                var compressed = new MemoryStream();
                using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal)) zlib.Write(data);
                data = compressed.ToArray();
                filter = " /Filter /FlateDecode";
            }

            data = Encrypt(number, data);
            return Concat(Latin1($"<< /Length {data.Length}{filter} >>\nstream\n"), data, Latin1("\nendstream"));
        }

        private byte[] Encrypt(int number, byte[] data)
        {
            if (Encryption == null) return data;

            var aes = Encryption == "AESV2";
            using var md5 = MD5.Create();
            var objectKey = md5.ComputeHash(_key.Concat(BitConverter.GetBytes(number).Take(3)).Concat(new byte[2])
                    .Concat(aes ? Latin1("sAlT") : Array.Empty<byte>()).ToArray())
                .Take(Math.Min(_key.Length + 5, 16)).ToArray();
            if (!aes) return Rc4(objectKey, data);

            using var cipher = Aes.Create();
            cipher.Key = objectKey;
            cipher.GenerateIV();
            return cipher.IV.Concat(cipher.EncryptCbc(data, cipher.IV)).ToArray();
        }

        private static byte[] Rc4(byte[] key, byte[] data)
        {
            var s = Enumerable.Range(0, 256).Select(x => (byte)x).ToArray();
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
            }

            var result = new byte[data.Length];
            for (int k = 0, i = 0, j = 0; k < data.Length; k++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
                result[k] = (byte)(data[k] ^ s[(s[i] + s[j]) & 255]);
            }

            return result;
        }

        private static byte[] Pad(string password) => Latin1(password).Concat(Padding).Take(32).ToArray();
        private static string Hex(byte[] bytes) => Convert.ToHexString(bytes);
        public static byte[] Latin1(string text) => Encoding.Latin1.GetBytes(text);
        private static byte[] Concat(params byte[][] parts) => parts.SelectMany(x => x).ToArray();
        private static void Write(Stream stream, params byte[][] parts) => Array.ForEach(parts, p => stream.Write(p));
    }
}
