// Stand-in for the maker's UUID helper: name-based UUIDs, version 3 (MD5) or 5 (SHA-1), RFC 4122 section 4.3.
using System.Security.Cryptography;
using System.Text;

namespace System
{
    public static class Uuid
    {
        /// <summary>Name space for URLs (RFC 4122 appendix C).</summary>
        public static readonly Guid UrlNamespace = new Guid("6ba7b811-9dad-11d1-80b4-00c04fd430c8");

        public static Guid Create(Guid namespaceId, string name, int version)
        {
            if (version != 3 && version != 5)
                throw new ArgumentOutOfRangeException(nameof(version), "Only name-based versions 3 and 5 exist.");

            var nameBytes = Encoding.UTF8.GetBytes(name ?? throw new ArgumentNullException(nameof(name)));
            var input = new byte[16 + nameBytes.Length];
            namespaceId.TryWriteBytes(input, bigEndian: true, out _);
            nameBytes.CopyTo(input, 16);

            var hash = version == 3 ? MD5.HashData(input) : SHA1.HashData(input);
            var uuid = hash.AsSpan(0, 16).ToArray();
            uuid[6] = (byte)((uuid[6] & 0x0F) | (version << 4));
            uuid[8] = (byte)((uuid[8] & 0x3F) | 0x80);
            return new Guid(uuid, bigEndian: true);
        }
    }
}
