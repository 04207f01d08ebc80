using System;
using System.IO;
using System.Text;

#pragma warning disable 1591

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// PDF indirect object DTO that identifies PDF objects by unique ID.
    /// </summary>
    /// <remarks>
    /// PDF Specs 7. 5.1 R Indirect Objects
    /// A PDF object may have identifier so that the object can be referred from another PDF object.
    /// </remarks>
    public class PdfIndirectObject : IPdfAddressable, IPdfElement
    {
        public PdfIndirectObject(long offset, int objectNumber, int objectGeneration)
        {
            this.Offset = offset;
            this.ObjectNumber = objectNumber;
            this.ObjectGeneration = objectGeneration;
        }

        public long Offset { get; }
        public int ObjectNumber { get; }
        public int ObjectGeneration { get; }

        public PdfObject Object { get; set; }

        public override string ToString()
        {
            return $"{ObjectNumber} {ObjectGeneration} obj\r\n" +
                   $"{Object}\r\n" +
                   "endobj\r\n";
        }

        /// <summary>
        /// Reads indirect object from stream.
        /// </summary>
        /// <returns></returns>
        public static PdfIndirectObject Read(Stream stream,
            IPdfObjectResolver resolver, IPdfCryptor cryptor)
        {
            var offset = stream.MoveToNextTokenByte();
            // The whole "number generation obj" header has to end within these 32 bytes, and the
            // first 'j' found marks its end.
            var temporary = stream.PeekBytes(32);
            var boundaryIndex = Array.IndexOf(temporary, (byte)'j');
            if (boundaryIndex < 0)
                throw new InvalidOperationException($"{nameof(PdfIndirectObject)}.{nameof(Read)} - " +
                                                    $"'obj' signature not detected at offset {offset}.");

            // Exactly three parts are accepted, so the tokens must be separated by single
            // whitespace characters; a run of two yields an empty part and is rejected.
            var headerParts = Encoding.ASCII.GetString(temporary, 0, boundaryIndex + 1)
                .Split(PdfCommon.WhitespaceChars);
            if (headerParts.Length != 3 ||
                !int.TryParse(headerParts[0], out var number) ||
                !int.TryParse(headerParts[1], out var generation) ||
                headerParts[2] != "obj")
                throw new InvalidOperationException($"{nameof(PdfIndirectObject)}.{nameof(Read)} - " +
                                                    $"Invalid start sequence at {offset}.");

            var indirectObject = new PdfIndirectObject(offset, number, generation);

            // cryptor for the objects of this indirect object
            var cryptorContext = cryptor == null
                    ? null
                    : new PdfCryptorContext(cryptor, number, generation);

            // Indirect Object header found, continue to read object.
            stream.ReadAllBytes(boundaryIndex + 1);
            // Skips the whitespace between "obj" and the body so the object parse starts on its
            // first token.
            stream.MoveToNextTokenByte();

            // The context carries this object's number and generation and is null when no cryptor
            // was given.
            var obj = PdfObject.Read(stream, cryptorContext);

            // If a dictionary is followed by stream object treat it as a stream object
            if (obj is PdfDictionaryObject dictObj && stream.PeekNextTokenByte() == 's')
            {
                var streamData = PdfIndirectStreamReader.Read(stream, dictObj, resolver);
                obj = new PdfStreamObject(dictObj, streamData, cryptorContext);
            }

            indirectObject.Object = obj;

            var endTokenStart = stream.MoveToNextTokenByte();
            // The end token is compared as exactly six ASCII bytes; anything else, including a
            // short read at end of stream, throws.
            if (Encoding.ASCII.GetString(stream.ReadAllBytes(6)) != "endobj")
            {
                throw new InvalidOperationException($"{nameof(PdfIndirectObject)}.{nameof(Read)} - " +
                                                    $"Invalid end token at {endTokenStart}.");
            }
            return indirectObject;
        }
    }
}
