/*
 * Base type for parsed PDF values. Read peeks the first byte of the next token and dispatches to
 * the reader for names, arrays, strings, numbers, dictionaries, indirect references, booleans or
 * null. '<' is split by the second byte into a dictionary or a hex string. A leading digit is
 * tested first as an "N G R" reference inside a 32-byte peek, then falls back to a plain number.
 * Any other start byte throws.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evritro.Mps.PdfAnalyser
{
    public abstract class PdfObject : IPdfElement
    {
        #region Constructors

        protected PdfObject()
        {
        }

        #endregion

        #region Abstract Object Properties

        public abstract PdfObjectType Type { get; }

        #endregion

        #region IPdfElement

        public abstract IEnumerable<string> DebugDumpLines();

        #endregion

        public static PdfObject Read(
            Stream stream,
            PdfCryptorContext cryptorContext)
        {
            // The head byte is only peeked, so each type reader sees the token from its first byte
            // and checks it again.
            var head = stream.PeekNextTokenByte();
            var offset = stream.Position;

            if (head == (int)'/')
            {
                return PdfNameObject.ReadNameObject(stream);
            }

            if (head == (int)'[')
            {
                return PdfArrayObject.ReadArrayObject(stream, cryptorContext);
            }

            if (head == (int)'(')
            {
                return PdfStringObject.ReadStringObject(stream, cryptorContext);
            }

            // Signed int with dot "+."
            // Signed int without dot "+0-9"
            // Float "-."
            if (head == (int)'+' || head == (int)'-' || head == (int)'.')
            {
                return PdfNumericObject.ReadNumericObject(stream);
            }

            // Index 0 of the two peeked bytes is the head '<'. A second '<' means "<<", which
            // begins a dictionary; anything else is a hex string such as "<4F2A>".
            if (head == '<')
            {
                // + Can be a dictionary (2x < tokens)
                // + Can be a hexidecimal string (follwed by a number then ...)
                var peekedBytes = stream.PeekBytes(2);
                if (peekedBytes.Length == 2 && peekedBytes[1] == (int)'<')
                {
                    return PdfDictionaryObject.ReadDictionaryObject(stream, cryptorContext);
                }
                else
                {
                    return PdfStringObject.ReadStringObject(stream, cryptorContext);
                }
            }

            // For example, "12 0 R" puts 'R' at index 5. The text "12 0 R" splits into "12", "0"
            // and "R", so a reference is returned and 6 bytes are consumed.
            if (head >= (int)'0' && head <= (int)'9')
            {
                var peekedBytes = stream.PeekBytes(32);
                var endOfObjectRefIndex = System.Array.IndexOf(peekedBytes, (byte)'R');
                // Index 0 is always a digit here, so only an 'R' found later in the peek can close
                // a reference.
                if (endOfObjectRefIndex > 0)
                {
                    var peekedString = System.Text.Encoding.ASCII.GetString(peekedBytes, 0, endOfObjectRefIndex + 1);
                    var x = peekedString.Split(PdfCommon.WhitespaceChars);
                    // Anything else falls through to a number. For "5 /Root", the first 'R' gives
                    // "5 /R", which splits into two parts. A double space also adds an empty part,
                    // so the count is no longer 3.
                    if (x.Length == 3 && int.TryParse(x[0], out int objectNumber) && int.TryParse(x[1], out int generationNumber) && x[2] == "R")
                    {
                        stream.ReadAllBytes(endOfObjectRefIndex + 1);
                        return new PdfObjectReference(objectNumber, generationNumber);
                    }
                }

                // Only the leading number bytes of the peek are consumed, so "12 0 obj" yields 12
                // and leaves " 0 obj" in the stream.
                var numberBytes = PdfNumericObject.GetNumberBytes(peekedBytes).ToArray();
                stream.ReadAllBytes(numberBytes.Length);
                return new PdfNumericObject(System.Text.Encoding.ASCII.GetString(numberBytes));
            }

            // A leading 't' or 'f' is handed to the boolean reader, which checks the full keyword.
            if (head == (int)'t' || head == (int)'f')
            {
                return PdfBooleanObject.ReadBooleanObject(stream);
            }

            if (head == (int)'n')
            {
                return PdfNullObject.ReadNullObject(stream);
            }

            throw new System.InvalidOperationException($"PdfObject.Read - Encountered invalid start token '{(char)head}' at offset {offset}.");
        }
    }
}
