// Stand-in for the maker's URF writer: writes Apple raster (URF) files, lines run-length encoded as in PWG 5102.4.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;

namespace ElteLix.Urf
{
    public static class UrfStreamWriter
    {
        /// <summary>"UNIRAST\0" and the page count (big-endian).</summary>
        public static void WriteUrfFileHeader(Stream stream, int pages)
        {
            stream.Write("UNIRAST\0"u8);
            WriteUInt32(stream, (uint)pages);
        }

        /// <summary>
        /// One page: the 32-byte page header, then each line as a repeat count and runs of pixels.
        /// Pixels are composed over white paper.
        /// </summary>
        public static void WriteUrfPage(Stream stream, IBmpProvider bitmap, UrfColorSpace colorSpace, int dpi)
        {
            var bytesPerPixel = colorSpace == UrfColorSpace.Luminance ? 1 : 3;
            stream.WriteByte((byte)(bytesPerPixel * 8));
            stream.WriteByte((byte)colorSpace);
            stream.WriteByte(1); // duplex: simplex
            stream.WriteByte(4); // quality: normal
            WriteUInt32(stream, 0);
            WriteUInt32(stream, 0);
            WriteUInt32(stream, (uint)bitmap.Width);
            WriteUInt32(stream, (uint)bitmap.Height);
            WriteUInt32(stream, (uint)dpi);
            WriteUInt32(stream, 0);
            WriteUInt32(stream, 0);

            byte[] previous = null;
            var repeat = 0;
            for (var y = 0; y < bitmap.Height; y++)
            {
                var line = ToPixels(bitmap.GetScanLine(y).Take(bitmap.Width), bitmap.Width, bytesPerPixel);
                if (previous != null && repeat < 255 && line.AsSpan().SequenceEqual(previous))
                {
                    repeat++;
                    continue;
                }
                if (previous != null)
                    WriteLine(stream, previous, repeat, bytesPerPixel);
                previous = line;
                repeat = 0;
            }
            if (previous != null)
                WriteLine(stream, previous, repeat, bytesPerPixel);
        }

        private static byte[] ToPixels(System.Collections.Generic.IEnumerable<int> scanLine, int width, int bytesPerPixel)
        {
            var pixels = new byte[width * bytesPerPixel];
            var x = 0;
            foreach (var bgra in scanLine)
            {
                var white = 255 - ((bgra >> 24) & 0xFF);
                var r = Math.Min(255, ((bgra >> 16) & 0xFF) + white);
                var g = Math.Min(255, ((bgra >> 8) & 0xFF) + white);
                var b = Math.Min(255, (bgra & 0xFF) + white);
                if (bytesPerPixel == 1)
                {
                    pixels[x++] = (byte)((r * 299 + g * 587 + b * 114 + 500) / 1000);
                }
                else
                {
                    pixels[x++] = (byte)r;
                    pixels[x++] = (byte)g;
                    pixels[x++] = (byte)b;
                }
            }
            return pixels;
        }

        /// <summary>
        /// Repeat count (extra copies of the line), then runs: 0..127 = next pixel n+1 times,
        /// 129..255 = 257-n literal pixels.
        /// </summary>
        private static void WriteLine(Stream stream, byte[] line, int repeat, int bytesPerPixel)
        {
            stream.WriteByte((byte)repeat);
            var count = line.Length / bytesPerPixel;
            var i = 0;
            while (i < count)
            {
                var run = 1;
                while (i + run < count && run < 128 && Same(line, i, i + run, bytesPerPixel))
                    run++;
                if (run > 1 || i + 1 == count)
                {
                    stream.WriteByte((byte)(run - 1));
                    stream.Write(line, i * bytesPerPixel, bytesPerPixel);
                    i += run;
                    continue;
                }

                var literal = 1;
                while (i + literal < count && literal < 128 && !(i + literal + 1 < count && Same(line, i + literal, i + literal + 1, bytesPerPixel)))
                    literal++;
                if (literal == 1)
                    stream.WriteByte(0);
                else
                    stream.WriteByte((byte)(257 - literal));
                stream.Write(line, i * bytesPerPixel, literal * bytesPerPixel);
                i += literal;
            }
        }

        private static bool Same(byte[] line, int a, int b, int bytesPerPixel) =>
            line.AsSpan(a * bytesPerPixel, bytesPerPixel).SequenceEqual(line.AsSpan(b * bytesPerPixel, bytesPerPixel));

        private static void WriteUInt32(Stream stream, uint value)
        {
            Span<byte> bytes = stackalloc byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            stream.Write(bytes);
        }
    }
}
