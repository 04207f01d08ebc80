/*
 * Decodes ASCII base-85 text into bytes. Every five characters from '!' to 'u' are read as the
 * base-85 digits of one 32-bit big-endian group, and 'z' stands for four zero bytes. Decoding
 * stops at '~' followed by '>' or at the end of input, and any other byte, such as whitespace, is
 * skipped. A short final group is padded before its bytes are written.
 */
using System;
using System.IO;

namespace Evritro.Mps.PdfAnalyser.Filters
{
    public class ASCII85 : IFilter
    {
        public static readonly IFilter Instance = new ASCII85();

        public MemoryStream Decode(Stream stream)
        {
            var n = 0;
            var acc = 0U;
            var output = new MemoryStream();

            while (true)
            {
                var readByte = stream.ReadByte();
                // Each digit is its character minus 33, so '!' is 0 and 'u' is 84.
                if (readByte >= '!' && readByte <= 'u')
                {
                    acc = (acc * 85U) + ((uint)readByte - 33U);
                    n++;
                    if (n == 5)
                    {
                        output.WriteByte((byte)(acc >> 24));
                        output.WriteByte((byte)((acc & 16711680) >> 16));
                        output.WriteByte((byte)((acc & 65280) >> 8));
                        output.WriteByte((byte)(acc & 255U));
                        n = 0;
                        acc = 0U;
                    }
                }
                else if (readByte == 'z')
                {
                    // 'z' is only valid between groups; inside a partly read group it throws.
                    if (n != 0)
                    {
                        throw new InvalidOperationException($"ASCII85.Decode - Unexpected position of 'z' {n}");
                    }
                    output.WriteByte(0);
                    output.WriteByte(0);
                    output.WriteByte(0);
                    output.WriteByte(0);
                }
                else if (readByte == '~' && stream.ReadByte() == '>')
                {
                    break;
                }

                if (readByte == -1)
                {
                    break;
                }
            }

            if (n > 0)
            {
                // Padding with the highest digit, 84, and keeping only n-1 bytes rounds the
                // partial group correctly; for example, two leftover characters yield one byte.
                for (int i = n; i < 5; i++)
                {
                    acc = acc * 85U + 84U;
                }
                for (int j = 0; j < n - 1; j++)
                {
                    output.WriteByte((byte)(acc >> 24));
                    acc <<= 8;
                }
            }

            return new MemoryStream(output.GetBuffer(), 0, (int)output.Length, false, true);
        }
    }
}
