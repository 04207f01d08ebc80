/*
 * Decodes hexadecimal text into bytes, two digits per byte with the first as the high nibble;
 * whitespace is skipped, '>' or the end of input ends the data, and any other character throws.
 */
using System;
using System.IO;

namespace Evritro.Mps.PdfAnalyser.Filters
{
    public class ASCIIHex : IFilter
    {
        public static readonly IFilter Instance = new ASCIIHex();

        public MemoryStream Decode(Stream stream)
        {
            var output = new MemoryStream();
            // -1 means no high nibble is waiting for its partner.
            var highNibble = -1;

            while (true)
            {
                var readByte = stream.ReadByte();
                if (readByte == -1 || readByte == '>') break;

                if (PdfCommon.IsWhitespace(readByte)) continue;

                if (readByte >= '0' && readByte <= '9') readByte -= '0';
                else if (readByte >= 'A' && readByte <= 'F') readByte = readByte - 'A' + 10;
                else if (readByte >= 'a' && readByte <= 'f') readByte = readByte - 'a' + 10;
                else throw new InvalidOperationException($"ASCIIHex.Decode - Invalid char '{(char)readByte}'.");

                if (highNibble != -1)
                {
                    output.WriteByte((byte)(highNibble * 16 + readByte));
                    highNibble = -1;
                }
                else
                {
                    highNibble = readByte;
                }
            }

            // An odd final digit is taken as a high nibble with a zero low nibble, so a trailing
            // 'A' gives 0xA0.
            if (highNibble != -1) output.WriteByte((byte)(highNibble * 16));

            output.Position = 0;
            return output;
        }
    }
}
