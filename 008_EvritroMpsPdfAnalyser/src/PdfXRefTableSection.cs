using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// PDF Cross Reference Table Section. Each section contains rows with a status bit and offset of an object.
    /// </summary>
    /// <remarks>
    /// PDF Specs 7. 5.4 Cross-Reference Table
    /// </remarks>
    public class PdfXRefTableSection
    {
        /// <summary>
        /// Shared empty array so Rows is never null.
        /// </summary>
        private static readonly PdfXRefTableRow[] EmptyRows = Array.Empty<PdfXRefTableRow>();

        private PdfXRefTableSection(int start, PdfXRefTableRow[] rows)
        {
            Start = start;
            Rows = rows ?? EmptyRows;
        }

        /// <summary>
        /// Reads <see cref="PdfXRefTableSection"/> from the stream.
        /// </summary>
        public static PdfXRefTableSection Read(Stream stream)
        {
            // 'xref' ('0 1') '\r\n' (...20 chars...)

            if (!PdfCommon.IsNumberCharacter(stream.PeekNextTokenByte()))
            {
                // Null is the end-of-sections signal for PdfXRefTable.Read, not an error.
                return null;
            }

            var offset = stream.Position;
            // Split on single spaces, so the line must be exactly "start count", for example "0
            // 6"; extra spaces or tabs fail the parse and throw.
            var rangeValues = stream.ReadLineAscii(1024).Split(' ');
            if (rangeValues.Length == 2 &&
                int.TryParse(rangeValues[0], out var start) &&
                int.TryParse(rangeValues[1], out var count))
            {
                // start + count may not exceed 0x7FFFFF; "0 6" passes, and a count of 0 gives an
                // empty section.
                if (start < 0 || count < 0 || start + count > 0x7FFFFF)
                {
                    throw new InvalidOperationException($"{nameof(PdfXRefTable)}.{nameof(Read)} - " +
                                                        $"Not supported xref sub section range '{start} {count}'.");
                }
                var rows = new List<PdfXRefTableRow>();
                // Moves past the end of the range line so the first row begins at a token byte.
                stream.MoveToNextTokenByte();

                // Each row is a fixed 20 bytes: ten-digit offset, space, five-digit generation,
                // space, flag and a two-byte end of line.
                var bytes = new byte[20];
                for (var i = 0; i < count; i++)
                {
                    // A short read means the stream ends before count rows.
                    if (stream.ReadAllBytes(bytes) != 20)
                    {
                        throw new InvalidOperationException($"{nameof(PdfXRefTableSection)}.{nameof(Read)} - " +
                                                            "Unexpected end of stream.");
                    }

                    var element = PdfXRefTableRow.FromBytes(bytes);
                    rows.Add(element);
                }

                // Count is later taken from Rows.Length, which equals the count read here because
                // every row was read or an exception was thrown.
                return new PdfXRefTableSection(start, rows.ToArray());
            }

            throw new InvalidOperationException($"{nameof(PdfXRefTableSection)}.{nameof(Read)} - " +
                                                $"Invalid sub section range at offset {offset}.");
        }

        /// <returns>String value of the Xref table section.</returns>
        public override string ToString()
            => $"{this.Start} {this.Count}\r\n" + string.Join("\r\n", this.Rows.Select(x => x.ToString()));

        /// <summary>
        /// Gets the start Object ID.
        /// </summary>
        public int Start { get; }

        /// <summary>
        /// Gets the count of following rows.
        /// </summary>
        public int Count => Rows.Length;

        /// <summary>
        /// Gets the DTO rows representing Object ID mapping table.
        /// </summary>
        public PdfXRefTableRow[] Rows { get; }
    }

    /// <summary>
    /// PDF Cross Reference Table Row.
    /// </summary>
    public class PdfXRefTableRow
    {
        /// <summary>
        /// Initializes new instance of the <see cref="PdfXRefTableRow"/> class.
        /// </summary>
        /// <param name="offset">
        /// The number of bytes from the beginning of the file to the beginning of the object.
        /// </param>
        /// <param name="generation">
        /// The object’s generation number, which shall be incremented by 1 every time the object is modified within an update.
        /// </param>
        /// <param name="flag">
        /// A flag specifiying whether the object is in use.
        /// </param>
        public PdfXRefTableRow(int offset, int generation, char flag)
        {
            // Negative values are rejected; the flag is not checked here.
            if (offset < 0)
                throw new ArgumentException(nameof(offset));

            if (generation < 0)
                throw new ArgumentException(nameof(generation));

            Offset = offset;
            Generation = generation;
            Flag = flag;
        }

        /// <summary>
        /// Reads a cross-reference table row from the bytes.
        /// </summary>
        /// <param name="bytes">
        /// Exactly 20 bytes of 'nnnnnnnnnn ggggg n/f eol' string.
        /// </param>
        public static PdfXRefTableRow FromBytes(byte[] bytes)
        {
            // Only the length and the separator positions are checked here; the digits are checked
            // by int.TryParse below.
            if (bytes?.Length != 20 ||
                bytes[10] != ' ' ||
                bytes[16] != ' ')
                throw new InvalidOperationException(
                    $"{nameof(PdfXRefTable)}.{nameof(FromBytes)} - " +
                    $"{nameof(PdfXRefTableRow)} format must be 'nnnnnnnn gggg x eol'");

            // Splitting into at most three parts leaves the flag and end of line in the unused
            // third part; the flag comes from byte 17.
            var parts = System.Text.Encoding.ASCII.GetString(bytes).Split(" ".ToCharArray(), 3);
            if (int.TryParse(parts[0], out var number) &&
                int.TryParse(parts[1], out var generation))
                return new PdfXRefTableRow(number, generation, (char)bytes[17]);

            throw new InvalidOperationException(
                $"{nameof(PdfXRefTable)}.{nameof(FromBytes)} - " +
                $"Invalid input for {nameof(PdfXRefTableRow)}.");
        }

        /// <summary>  Returns a string that represents the current object.</summary>
        public override string ToString()
            => $"{this.Offset:0000000000} {this.Generation:00000} {this.Flag}";

        /// <summary>
        /// Gets the offset of the object.
        /// </summary>
        public int Offset { get; }

        /// <summary>
        /// Gets the object’s generation number.
        /// </summary>
        public int Generation { get; }

        /// <summary>
        /// Gets the object usage flag.
        /// </summary>
        public char Flag { get; }
    }
}
