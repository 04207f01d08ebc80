/*
 * Decodes PDF run-length data: a length byte from 0 to 127 copies the next length+1 bytes
 * literally, 129 to 255 repeats the next byte 257-length times, and 128 or the end of input stops.
 */
using System.IO;

namespace Evritro.Mps.PdfAnalyser.Filters
{
    public class RunLength : IFilter
    {
        public static readonly IFilter Instance = new RunLength();

        public MemoryStream Decode(Stream stream)
        {
            var output = new MemoryStream();

            while (true)
            {
                var readByte = stream.ReadByte();
                if (readByte == -1 || readByte == 128) break;

                if (readByte < 128)
                {
                    for (var i = 0; i <= readByte; i++)
                    {
                        output.WriteByte((byte)stream.ReadByte());
                    }
                }
                else
                {
                    var repeatedByte = (byte)stream.ReadByte();
                    // For example, a length byte of 254 gives three copies.
                    var repeatCount = 257 - readByte;
                    for (int i = 0; i < repeatCount; i++)
                    {
                        output.WriteByte(repeatedByte);
                    }
                }
            }

            return new MemoryStream(output.GetBuffer(), 0, (int)output.Length, false, true);
        }
    }
}
