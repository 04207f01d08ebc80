/*
 * Represents a PDF name such as "/Type", stored with its leading solidus. The constructor rejects
 * null and any text without '/'. ReadNameObject consumes the '/' token, then adds bytes until
 * whitespace, end of stream, a delimiter or 256 bytes in total, and decodes the result as ASCII.
 * Dictionary lookups compare Name as an exact string, so the stored form must keep the '/'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    public class PdfNameObject : PdfObject
    {
        #region Constructors

        public PdfNameObject(string name)
        {
            // The null check runs first, so StartsWith is never called on null.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            if (!name.StartsWith("/"))
                throw new ArgumentException("Pdf name object should start with solidus '/'");
        }

        #endregion

        #region Object Properties

        public override PdfObjectType Type => PdfObjectType.Name;

        #endregion

        #region Public Properties

        public string Name { get; }

        #endregion

        #region Object Methods

        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region IPdfElement

        public override IEnumerable<string> DebugDumpLines()
        {
            yield return Name;
        }

        #endregion

        #region Public Methods

        public new static PdfNameObject ReadNameObject(Stream stream)
        {
            const int NameMaxLength = 256;
            var startToken = stream.ReadNextTokenByte();

            // Requires begin-token solidus '/' (2F)
            if (startToken != (int)'/')
                throw new InvalidOperationException($"PdfNameObject.Read - Encountered invalid start token at offset {stream.Position - 1}.");

            var bytes = new List<byte> { (byte)startToken };

            // The 256-byte cap includes the '/'. Reaching it ends the name without an error and
            // leaves the remaining bytes in the stream.
            while (bytes.Count < NameMaxLength)
            {
                var next = stream.ReadByte();
                // A whitespace terminator is consumed and not stored, so the stream ends up just
                // past it.
                if (next == -1 || PdfCommon.IsWhitespace(next)) break;

                // Name cannot contain any delimiters.
                if (next == (byte)'/' || next == (byte)'<' || next == (byte)'>' ||
                    next == (byte)'[' || next == (byte)']' ||
                    next == (byte)'(' || next == (byte)')')
                {
                    // The delimiter is pushed back so the next reader starts on it. For example,
                    // in "/Type/Page" the second '/' begins the value. This needs a seekable
                    // stream.
                    stream.Seek(-1, SeekOrigin.Current);
                    break;
                }
                bytes.Add((byte)next);
            }

            var nameBytes = bytes.ToArray();
            // Encoding.ASCII turns any byte above 127 into '?'.
            return new PdfNameObject(Encoding.ASCII.GetString(nameBytes));
        }

        #endregion
    }
}
