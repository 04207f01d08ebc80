/*
 * Keeps a PDF number as its original ASCII text and converts it only on request. AsInt32 and
 * AsFloat return null when the text does not parse. ReadNumericObject collects number characters
 * from the stream. PdfObject.Read uses GetNumberBytes to count how many peeked bytes form a number
 * before consuming them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Evritro.Mps.PdfAnalyser
{
    public class PdfNumericObject : PdfObject
    {
        #region Constructors

        public PdfNumericObject(string value)
        {
            // The text is stored unparsed, so a value such as "1.5" can be read as a float while
            // its integer form is null.
            Value = value ?? throw new ArgumentNullException();
        }

        #endregion

        #region Public Properties

        public string Value { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the value of the current PDF numeric object in 32-bit integer.
        /// </summary>
        public int? AsInt32()
        {
            // int.TryParse uses the current culture and integer style. "1.5" fails and returns
            // null, and the dictionary array helpers then map that to 0.
            if (int.TryParse(Value, out int intValue))
                return intValue;

            return null;
        }

        /// <summary>
        /// Gets the value of the current PDF numeric object in floating-point number.
        /// </summary>
        public float? AsFloat()
        {
            // Parsing uses the invariant culture, so "3.25" is read as 3.25 in any locale.
            // AllowThousands also lets "1,000" parse as 1000.
            if (float.TryParse(Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float floatValue))
                return floatValue;

            return null;
        }

        #endregion

        #region Object Properties

        public override PdfObjectType Type => PdfObjectType.Numeric;

        #endregion

        #region IPdfElement

        public override IEnumerable<string> DebugDumpLines()
        {
            yield return Value;
        }

        #endregion

        #region Object Methods

        public override string ToString()
        {
            return Value;
        }

        #endregion

        public new static PdfNumericObject ReadNumericObject(Stream stream)
        {
            const int NumberMaxLength = 32;
            var offset = stream.MoveToNextTokenByte();

            var bytes = new List<byte>();
            // The loop stops at the first non-number byte or once 32 bytes have been collected.
            while (bytes.Count < NumberMaxLength)
            {
                var next = stream.ReadByte();
                if (PdfCommon.IsNumberCharacter(next))
                {
                    bytes.Add((byte)next);
                    continue;
                }

                // The terminator is stepped back over so the following token is still readable. At
                // end of stream (-1) there is nothing to undo.
                if (next != -1) stream.Seek(-1, SeekOrigin.Current);
                break;
            }

            // A full 32 bytes counts as too long even if the number ends exactly there, so at most
            // 31 characters are accepted.
            if (bytes.Count == NumberMaxLength)
                throw new InvalidOperationException($"PdfNumericObject.Read - Encountered invalid token at index {offset}.");

            var numberBytes = bytes.ToArray();
            return new PdfNumericObject(System.Text.Encoding.ASCII.GetString(numberBytes));
        }

        /// <summary>
        /// Lazily yields the leading run of number characters and stops at the first other byte.
        /// Its length therefore equals the number of bytes to consume.
        /// </summary>
        public static IEnumerable<byte> GetNumberBytes(IEnumerable<byte> bytes)
        {
            foreach (var b in bytes)
            {
                if (PdfCommon.IsNumberCharacter(b))
                    yield return b;
                else break;
            }
        }
    }
}
