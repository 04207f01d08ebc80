using System.IO;
using System.IO.Compression;

namespace Evritro.Mps.PdfAnalyser.Filters
{
    public class Deflate : IFilter
    {
        public static readonly IFilter Instance = new Deflate();

        public MemoryStream Decode(Stream stream)
        {
            // These two bytes are consumed whatever they are, and DeflateStream expects raw
            // deflate data, so this is how the zlib header is skipped. An unusual header is only
            // logged.
            var first = stream.ReadByte();
            var second = stream.ReadByte();
            if ((first != 0x78 && first != 0x79) || second != 0x9c)
            {
                // This probably means that the stream contains raw block without zlib header & checksum.
                // Although this is valid according to spec, it is flagged as not a well-formatted data stream.
                // Strangely adobe acrobat seem to tolerate this.
                Logger.Log($"[Deflate.Decode] Uncommon prefix found cmf=0x{first:x} flg=0x{second:x}. Ignore and continue on...");
            }

            using (var deflated = new DeflateStream(stream, CompressionMode.Decompress))
            {
                var output = new MemoryStream();
                deflated.CopyTo(output);
                return new MemoryStream(output.GetBuffer(), 0, (int)output.Length, false, true);
            }
        }
    }
}
