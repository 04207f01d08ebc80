/*
 * Models an indirect reference (object number, generation and R) and parses one from a stream.
 * ReadObjectReference gathers bytes up to the first R, splits them on spaces and builds an
 * instance. Equals and GetHashCode compare the numbers so references can serve as keys.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Evritro.Mps.PdfAnalyser
{
    public class PdfObjectReference : PdfObject ,IEquatable<PdfObjectReference>
    {
        public PdfObjectReference(int objectNumber, int objectGeneration)
        {
            ObjectNumber = objectNumber;
            ObjectGeneration = objectGeneration;
        }
        public int ObjectNumber { get; }
        public int ObjectGeneration { get; }
        public override PdfObjectType Type => PdfObjectType.ObjectReference;

        public override IEnumerable<string> DebugDumpLines()
        {
            return new[] {ToString()};
        }

        public override string ToString()
        {
            return $"{ObjectNumber} {ObjectGeneration} R";
        }

        public static PdfObjectReference ReadObjectReference(Stream stream)
        {
            var startPosition = stream.MoveToNextTokenByte();
            var tokenBytes = new List<byte>();

            while (tokenBytes.Count < 32)
            {
                var val = stream.ReadByte();
                tokenBytes.Add((byte) val);
                // Byte 82 is ASCII R, so "12 0 R" splits into three parts giving object 12,
                // generation 0. A double space yields more parts and breaks.
                if (val == 82)
                {
                    var all = Encoding.ASCII.GetString(tokenBytes.ToArray()).Split(' ');

                    if (all.Length != 3 || !int.TryParse(all[0], out int objectNumber) ||
                        !int.TryParse(all[1], out int objectGeneration) || all[2] != "R")
                        break;

                    return new PdfObjectReference(objectNumber, objectGeneration);
                }
            }

            // Reached on a malformed token, or after 32 bytes without an R.
            throw new InvalidOperationException($"PdfObjectReference.Read - Encountered invalid token at offset {startPosition}.");
        }

        public bool Equals(PdfObjectReference other)
        {
            if (other == null) return false;
            return (ObjectNumber == other.ObjectNumber) && (ObjectGeneration == other.ObjectGeneration);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PdfObjectReference);
        }

        /// <summary>
        /// Only the object number is hashed, which stays consistent with Equals; references
        /// differing only in generation collide.
        /// </summary>
        public override int GetHashCode()
        {
            return ObjectNumber;
        }
    }
}
