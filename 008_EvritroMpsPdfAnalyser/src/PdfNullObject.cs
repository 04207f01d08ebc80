/*
 * Parses the PDF "null" keyword. It moves to the next token, reads exactly four bytes and compares
 * them with "null". A match always returns the one shared instance, so every parsed null is the
 * same object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    public class PdfNullObject : PdfObject
    {
        #region Constructors

        private static readonly byte[] NullTokenBytes = Encoding.ASCII.GetBytes("null");
        /// <summary>
        /// A single shared instance is enough because a null object carries no state.
        /// </summary>
        private static readonly PdfNullObject SharedInstance = new PdfNullObject();

        #endregion

        #region Object Properties

        public override PdfObjectType Type => PdfObjectType.Null;

        #endregion

        #region IPdfElement

        public override IEnumerable<string> DebugDumpLines()
        {
            yield return "null";
        }

        #endregion

        #region Object Methods

        public override string ToString()
        {
            return "null";
        }

        #endregion

        #region Public Methods

        public new static PdfNullObject ReadNullObject(Stream stream)
        {
            var offset = stream.MoveToNextTokenByte();
            // Only four bytes are compared. In "nullx" the keyword matches and 'x' stays in the
            // stream for the next reader.
            var tokenBytes = stream.ReadAllBytes(4);  // matching "null" keyword

            if (tokenBytes.SequenceEqual(NullTokenBytes))
                return SharedInstance;

            // Requires null token.
            throw new InvalidOperationException($"PdfNullObject.Read - Unexpected tokens at offset {offset}.");
        }

        #endregion
    }
}
