/*
 * Models a PDF array object. It parses a bracketed list from a stream by reading child objects
 * with PdfObject.Read until the next token byte is ']', and it prints itself as indented lines for
 * debugging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

namespace Evritro.Mps.PdfAnalyser {
    public class PdfArrayObject : PdfObject {
        private readonly List<PdfObject> _objects;

        public PdfArrayObject(IEnumerable<PdfObject> objects) {
            _objects = new List<PdfObject>(objects);
        }

        public ICollection<PdfObject> Objects {
            get {
                return _objects;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException if the first token byte is not '['. The loop ends when
        /// the peeked token byte is ']', and that byte is then consumed; any other byte there
        /// throws. Parse errors in children come from Read.
        /// </summary>
        public static PdfArrayObject ReadArrayObject(Stream stream, PdfCryptorContext cryptorContext) {
            var openingToken = stream.ReadNextTokenByte();
            if (openingToken != '[') {
                throw new InvalidOperationException(
                    $"PdfArrayObject.Read - Unexpected opening character '{(char) openingToken}' at offset {stream.Position - 1}.");
            }

            var objects = new List<PdfObject>();
            while (stream.PeekNextTokenByte() != ']') {
                var childObj = Read(stream, cryptorContext);
                objects.Add(childObj);
            }

            var closingToken = stream.ReadByte();
            if (closingToken != ']') {
                throw new InvalidOperationException(
                    $"PdfArrayObject.Read - Unexpected closing character '{(char) closingToken}' at offset {stream.Position - 1}.");
            }

            return new PdfArrayObject(objects);
        }


        public override PdfObjectType Type => PdfObjectType.Array;

        /// <summary>
        /// Each nesting level adds two spaces of indent, so an array inside an array prints its
        /// elements four spaces in.
        /// </summary>
        public override IEnumerable<string> DebugDumpLines() {
            {
                yield return "[";
                foreach (var obj in _objects) {
                    foreach (var line in obj.DebugDumpLines()) {
                        yield return "  " + line;
                    }
                }
                yield return "]";
            }
        }

        /// <summary>
        /// Joins the dump lines with CRLF. PageTreeWalkEnv uses ToString output as a cache key for
        /// XObject entries.
        /// </summary>
        public override string ToString() {
            return string.Join("\r\n", DebugDumpLines());
        }
    }
}
