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
            var array = new MemoryStream();

            while (true)
            {
                var readByte = stream.ReadByte();
                if (readByte >= '!' && readByte <= 'u')
                {
                    acc = (acc * 85U) + ((uint)readByte - 33U);
                    n++;
                    if (n == 5)
                    {
                        array.WriteByte((byte)(acc >> 24));
                        array.WriteByte((byte)((acc & 16711680) >> 16));
                        array.WriteByte((byte)((acc & 65280) >> 8));
                        array.WriteByte((byte)(acc & 255U));
                        n = 0;
                        acc = 0U;
                    }
                }
                else if (readByte == 'z')
                {
                    if (n != 0)
                    {
                        throw new InvalidOperationException($"ASCII85.Decode - Unexpected position of 'z' {n}");
                    }
                    array.WriteByte(0);
                    array.WriteByte(0);
                    array.WriteByte(0);
                    array.WriteByte(0);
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
                for (int i = n; i < 5; i++)
                {
                    acc = acc * 85U + 84U;
                }
                for (int j = 0; j < n - 1; j++)
                {
                    array.WriteByte((byte)(acc >> 24));
                    acc <<= 8;
                }
            }

            return new MemoryStream(array.GetBuffer(), 0, (int)array.Length, false, true);
        }
    }
}
