using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// Cross-reference table. Represents text-based cross-reference table.
    /// </summary>
    /// <remarks>
    /// Cross-Reference table format:
    /// 1. 'xref' keyword
    /// 2. List of sections. Each section representes range of indirect object IDs
    /// 3. Optional 'trailer' keyword followed by trailer dictionary
    /// </remarks>
    public class PdfXRefTable : IPdfAddressable, IPdfElement
    {
        /// <summary>
        /// Constructor for <see cref="PdfXRefTable"/>.
        /// </summary>
        public PdfXRefTable(long offset, PdfXRefTableSection[] sections)
        {
            Offset = offset;
            Sections = sections;
        }

        /// <summary>
        /// Gets the offset.
        /// </summary>
        public long Offset { get; }

        /// <summary>
        /// Gets the cross-reference table sections.
        /// </summary>
        public PdfXRefTableSection[] Sections { get; }

        /// <summary>
        /// Gets or sets the following PDF trailer.
        /// </summary>
        public PdfTrailerDictionary FollowingTrailer { get; set; }

        /// <summary>
        /// Gets or sets the previous one.
        /// </summary>
        public PdfXRefTable Prev { get; set; }

        /// <summary>  Returns a string that represents the current object.</summary>
        public override string ToString()
        {
            // Only the keyword and the sections are written; the trailer is not part of this text.
            var sb = new StringBuilder();
            sb.AppendLine("xref");
            foreach (var section in this.Sections)
                sb.AppendLine(section.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Reads <see cref="PdfXRefTable"/> from the stream.
        /// </summary>
        public static PdfXRefTable ReadIncludingTrailer(Stream stream)
        {
            return null;
        }

        /// <summary>
        /// Reads the specified stream (from the current position) as Xref Table.
        /// </summary>
        public static PdfXRefTable Read(Stream stream)
        {
            var offset = stream.MoveToNextTokenByte();
            // The whole first line, trimmed, must be "xref"; a range on the same line is rejected.
            var token = stream.ReadLineAscii(1024).Trim();
            if (token != "xref")
            {
                throw new InvalidOperationException($"{nameof(PdfXRefTable)}.{nameof(Read)} - " +
                                                    $"Invalid xref start token at offset {offset}.");
            }

            var xrefTableSections = new List<PdfXRefTableSection>();
            // Sections are read until the next token does not start with a digit, such as
            // "trailer", which is left in the stream for the caller.
            while (true)
            {
                var section = PdfXRefTableSection.Read(stream);
                if (section == null)
                {
                    break;
                }
                xrefTableSections.Add(section);
            }

            // A table with no sections gives an empty array, not null.
            return new PdfXRefTable(offset, xrefTableSections.ToArray());
        }
    }
}
