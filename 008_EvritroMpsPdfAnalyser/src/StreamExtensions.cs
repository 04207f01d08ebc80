using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// Token-level reading helpers over a seekable PDF stream.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Skips whitespace and returns the next byte without consuming it; -1 at the end of the stream.
        /// </summary>
        public static int PeekNextTokenByte(this Stream stream)
        {
            var b = ReadNextTokenByte(stream);
            if (b != -1) stream.Seek(-1, SeekOrigin.Current);
            return b;
        }

        /// <summary>
        /// Skips whitespace and returns the position of the next token.
        /// </summary>
        public static long MoveToNextTokenByte(this Stream stream)
        {
            PeekNextTokenByte(stream);
            return stream.Position;
        }

        /// <summary>
        /// Skips whitespace and consumes the next byte; -1 at the end of the stream.
        /// </summary>
        public static int ReadNextTokenByte(this Stream stream)
        {
            int b;
            do
            {
                b = stream.ReadByte();
            } while (b != -1 && PdfCommon.IsWhitespace(b));
            return b;
        }

        /// <summary>
        /// Reads up to <paramref name="count"/> bytes; fewer only at the end of the stream.
        /// </summary>
        public static byte[] ReadAllBytes(this Stream stream, int count)
        {
            var buffer = new byte[count];
            var read = ReadAllBytes(stream, buffer);
            if (read < count) Array.Resize(ref buffer, read);
            return buffer;
        }

        /// <summary>
        /// Fills the buffer and returns the number of bytes read, less than its length only at the end of the stream.
        /// </summary>
        public static int ReadAllBytes(this Stream stream, byte[] buffer)
        {
            var total = 0;
            while (total < buffer.Length)
            {
                var read = stream.Read(buffer, total, buffer.Length - total);
                if (read == 0) break;
                total += read;
            }
            return total;
        }

        /// <summary>
        /// Reads up to <paramref name="count"/> bytes and returns to the position before them.
        /// </summary>
        public static byte[] PeekBytes(this Stream stream, int count)
        {
            var position = stream.Position;
            var bytes = ReadAllBytes(stream, count);
            stream.Seek(position, SeekOrigin.Begin);
            return bytes;
        }

        /// <summary>
        /// Reads the rest of the stream.
        /// </summary>
        public static byte[] ReadToEnd(this Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Reads one line of at most <paramref name="maxLength"/> bytes. CR, LF or CR LF ends it and is
        /// consumed but not returned.
        /// </summary>
        public static string ReadLineAscii(this Stream stream, int maxLength)
        {
            var bytes = new List<byte>();
            while (bytes.Count < maxLength)
            {
                var b = stream.ReadByte();
                if (b == -1 || b == '\n') break;
                if (b == '\r')
                {
                    if (stream.ReadByte() is var next && next != '\n' && next != -1)
                        stream.Seek(-1, SeekOrigin.Current);
                    break;
                }
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }
    }
}
