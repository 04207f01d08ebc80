using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    public class PdfBooleanObject : PdfObject
    {
        private static readonly byte[] TrueTokenBytes = Encoding.ASCII.GetBytes("true");
        private static readonly byte[] FalseTokenBytes = Encoding.ASCII.GetBytes("false");

        public PdfBooleanObject(bool value)
        {
            Value = value;
        }

        public bool Value { get; }

        public override PdfObjectType Type => PdfObjectType.Boolean;

        public override IEnumerable<string> DebugDumpLines()
        {
            yield return ToString();
        }

        public override string ToString()
        {
            return Value ? "true" : "false";
        }

        public static PdfBooleanObject ReadBooleanObject(Stream stream)
        {
            var offset = stream.MoveToNextTokenByte();
            if (stream.PeekBytes(4).SequenceEqual(TrueTokenBytes))
            {
                stream.ReadAllBytes(4);
                return new PdfBooleanObject(true);
            }

            if (stream.PeekBytes(5).SequenceEqual(FalseTokenBytes))
            {
                stream.ReadAllBytes(5);
                return new PdfBooleanObject(false);
            }

            // Requires true or false token.
            throw new InvalidOperationException($"PdfBooleanObject.Read - Unexpected tokens at offset {offset}.");
        }
    }
}
