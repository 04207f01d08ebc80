using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// PDF file header DTO represents the header at the very beginning of PDF file,
    /// for example '%PDF-1.6'.
    /// </summary>
    /// <remarks>
    /// PDF Specs 7. 5.2 File Header
    /// </remarks>
    public class PdfHeader : IPdfAddressable, IPdfElement
    {
        /// <summary>
        /// Only the first five bytes of a candidate line are compared, so any version digits after
        /// the dash are accepted.
        /// </summary>
        private static readonly byte[] HeaderSignature
                = System.Text.Encoding.ASCII.GetBytes("%PDF-");

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="header"></param>
        public PdfHeader(long offset, string header)
        {
            Offset = offset;
            Header = header;
        }

        /// <summary>
        /// Gets the offset.
        /// </summary>
        public long Offset { get; }

        /// <summary>
        /// Gets the header.
        /// </summary>
        public string Header { get; }

        /// <returns>The string value of the header.</returns>
        public override string ToString() => this.Header;

        /// <summary>
        /// Reads <see cref="PdfHeader"/> from the stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static PdfHeader Read(Stream stream)
        {
            // -1 means no '%' has been seen on the current candidate line; otherwise it holds the
            // offset of that '%'.
            var position = -1L;
            var buffer = new List<byte>();
            // The 1024-byte budget counts every byte read, including discarded candidate lines, so
            // a header line ending after byte 1024 is not found.
            for (var i = 0; i < 1024; i++)
            {
                var code = stream.ReadByte();
                if (code == -1)
                    throw new InvalidOperationException(
                        $"{nameof(PdfHeader)}.{nameof(Read)} - Unexpected end of stream.");

                if (position == -1)
                {
                    if (code == '%')
                    {
                        // The '%' has already been consumed, so its offset is one less than the
                        // current position. PdfXRefMap adds this value to every xref offset.
                        position = stream.Position - sizeof(byte);
                        buffer.Clear();
                        buffer.Add((byte)'%');
                    }
                    continue;
                }

                buffer.Add((byte)code);

                if (code != '\n' && code != '\r')
                    continue;

                // A line that is shorter than the signature or does not start with it is dropped,
                // and scanning resumes at the next '%'.
                if (!HeaderSignature.SequenceEqual(buffer.Take(HeaderSignature.Length)))
                {
                    position = -1;
                    continue;
                }

                // The buffer still ends in the CR or LF that closed the line; Trim removes it.
                var headerText = Encoding.ASCII.GetString(buffer.ToArray()).Trim();
                return new PdfHeader(position, headerText);
            }
            throw new InvalidOperationException(
                $"{nameof(PdfHeader)}.{nameof(Read)} - PDF header not found in first 1024 bytes.");
        }
    }
}
