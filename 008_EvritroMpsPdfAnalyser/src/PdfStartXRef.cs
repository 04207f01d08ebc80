using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// PDF startxref DTO keeps the location of the last cross reference table offset.
    /// </summary>
    /// <remarks>
    /// PDF Specs 7.5.5 File Trailer
    /// The file's tail contains the last cross reference offset.
    /// </remarks>
    public class PdfStartXRef : IPdfAddressable, IPdfElement
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="startxref"></param>
        public PdfStartXRef(long offset, long startxref)
        {
            Offset = offset;
            StartXRef = startxref;
        }

        /// <summary> Gets the offset. </summary>
        public long Offset { get; }

        /// <summary>
        /// Gets the startxref.
        /// </summary>
        public long StartXRef { get; }

        /// <returns></returns>
        public override string ToString()
        {
            return "startxref" + "\r\n" + StartXRef + "\r\n" + "%%EOF";
        }

        /// <summary>
        /// Finds PDF Cross Reference Table offset by reading last a few bytes from the stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="bufferSize">(Optional) The buffer size. Default size is 64 </param>
        /// <returns></returns>
        public static PdfStartXRef FindLastStartxref(Stream stream, int bufferSize = 64)
        {
            // Only the last min(Length, bufferSize) bytes are searched. For a 1000-byte file and
            // the default 64, the window is bytes 936 to 999.
            stream.Seek(-1 * Math.Min(stream.Length, (long)bufferSize), SeekOrigin.End);
            var data = stream.ReadToEnd();

            var dataString = Encoding.ASCII.GetString(data);
            var eofIndex = dataString.LastIndexOf("%%EOF", StringComparison.Ordinal);
            var startxrefIndex = dataString.LastIndexOf("startxref", StringComparison.Ordinal);
            // Both keywords must lie in the window, with the last "startxref" before the last
            // "%%EOF"; otherwise null is returned rather than an exception.
            if (eofIndex > startxrefIndex && startxrefIndex >= 0)
            {
                // Splitting on both CR and LF and dropping empty entries accepts CRLF, LF or CR
                // line ends alike.
                var lines = dataString.Substring(startxrefIndex, eofIndex - startxrefIndex + "%%EOF".Length)
                    .Split("\r\n".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length == 3 &&
                    lines[0].Trim() == "startxref" &&
                    lines[2].Trim() == "%%EOF" &&
                    long.TryParse(lines[1].Trim(), out var startxref))
                {
                    // Turns the window index into a file offset. Example: 1000 - 64 + 10 = 946
                    // when "startxref" starts at index 10 of the window.
                    return new PdfStartXRef(stream.Length - data.Length + startxrefIndex, startxref);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads <see cref="PdfStartXRef"/> from the provided stream.
        /// </summary>
        /// <param name="stream">PDF file stream.</param>
        /// <returns>Startxref object.</returns>
        public static PdfStartXRef Read(Stream stream)
        {
            var offset = stream.MoveToNextTokenByte();

            if (stream.ReadLineAscii(1024).Trim() != "startxref")
                throw new InvalidOperationException($"{nameof(PdfStartXRef)}.{nameof(Read)} - " +
                                                    $"Miss 'startxref' token before offset {stream.Position}.");

            // long.TryParse with its default style accepts leading and trailing white space, so
            // this line needs no Trim.
            if (!long.TryParse(stream.ReadLineAscii(1024), out var startxref))
                throw new InvalidOperationException($"{nameof(PdfStartXRef)}.{nameof(Read)} - " +
                                                    $"Invalid startxref value before offset {stream.Position}.");

            // StartsWith allows further bytes after "%%EOF" on the same line.
            if (!stream.ReadLineAscii(1024).Trim().StartsWith("%%EOF"))
                throw new InvalidOperationException($"{nameof(PdfStartXRef)}.{nameof(Read)} - " +
                                                    $"Invalid trailer eof before offset {stream.Position}.");

            return new PdfStartXRef(offset, startxref);
        }
    }
}
