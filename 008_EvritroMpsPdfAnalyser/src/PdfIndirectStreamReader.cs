using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// Reads the raw data between the 'stream' and 'endstream' keywords of an indirect stream object.
    /// </summary>
    /// <remarks>
    /// PDF Specs 7.3.8 Stream Objects
    /// </remarks>
    public static class PdfIndirectStreamReader
    {
        private static readonly byte[] StreamToken = Encoding.ASCII.GetBytes("stream");
        private static readonly byte[] EndStreamToken = Encoding.ASCII.GetBytes("endstream");

        /// <summary>
        /// Reads the stream data, leaving the position after 'endstream'. The length comes from /Length,
        /// direct or indirect; when it is missing or wrong, the data ends at the next 'endstream'.
        /// </summary>
        public static Stream Read(Stream stream, PdfDictionaryObject dictionary, IPdfObjectResolver resolver)
        {
            var offset = stream.MoveToNextTokenByte();
            if (!stream.ReadAllBytes(StreamToken.Length).SequenceEqual(StreamToken))
                throw new InvalidOperationException($"{nameof(PdfIndirectStreamReader)}.{nameof(Read)} - " +
                                                    $"'stream' keyword not found at offset {offset}.");

            // The keyword is followed by CR LF or LF before the data.
            var eol = stream.ReadByte();
            if (eol == '\r' && stream.ReadByte() != '\n')
                stream.Seek(-1, SeekOrigin.Current);

            var dataStart = stream.Position;
            var lengthObj = dictionary["/Length"];
            if (lengthObj is PdfObjectReference && resolver != null)
                lengthObj = resolver.DereferenceIfNeeded(lengthObj);
            var length = (lengthObj as PdfNumericObject)?.AsInt32();

            if (length >= 0 && dataStart + length <= stream.Length)
            {
                stream.Seek(dataStart + length.Value, SeekOrigin.Begin);
                if (stream.PeekNextTokenByte() == 'e' && stream.PeekBytes(EndStreamToken.Length).SequenceEqual(EndStreamToken))
                {
                    stream.ReadAllBytes(EndStreamToken.Length);
                    return ReadRange(stream, dataStart, length.Value);
                }
            }

            stream.Seek(dataStart, SeekOrigin.Begin);
            var end = Utilities.SearchStream(stream, EndStreamToken);
            if (end < 0)
                throw new InvalidOperationException($"{nameof(PdfIndirectStreamReader)}.{nameof(Read)} - " +
                                                    $"'endstream' not found after offset {dataStart}.");

            // The end-of-line before 'endstream' is not part of the data.
            var dataEnd = end;
            stream.Seek(end - 1, SeekOrigin.Begin);
            if (dataEnd > dataStart && stream.ReadByte() == '\n') dataEnd--;
            stream.Seek(dataEnd - 1, SeekOrigin.Begin);
            if (dataEnd > dataStart && stream.ReadByte() == '\r') dataEnd--;

            var data = ReadRange(stream, dataStart, (int)(dataEnd - dataStart));
            stream.Seek(end + EndStreamToken.Length, SeekOrigin.Begin);
            return data;
        }

        private static Stream ReadRange(Stream stream, long start, int length)
        {
            var position = stream.Position;
            stream.Seek(start, SeekOrigin.Begin);
            var bytes = stream.ReadAllBytes(length);
            stream.Seek(position, SeekOrigin.Begin);
            // The buffer is visible, so an unfiltered stream is handed on without a copy.
            return new MemoryStream(bytes, 0, bytes.Length, false, true);
        }
    }
}
