using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// PDF Trailer Dictionary DTO contains the address of the Cross Reference Table and
    /// various attributes of the PDF document.
    /// </summary>
    /// <remarks>
    /// PDF Specs 7. 5.5 File Trailer
    /// </remarks>
    public class PdfTrailerDictionary : IPdfAddressable, IPdfElement
    {
        /// <summary>
        /// Exactly seven bytes are read and compared; no delimiter check follows, so the dictionary
        /// parse starts right after them.
        /// </summary>
        private static readonly byte[] TrailerTokenBytes = Encoding.ASCII.GetBytes("trailer");

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="trailerDictionary"></param>
        public PdfTrailerDictionary(long offset, PdfDictionaryObject trailerDictionary)
        {
            Offset = offset;
            Dictionary = trailerDictionary;
        }

        /// <summary>
        /// Gets the offset.
        /// </summary>
        public long Offset { get; }

        /// <summary>
        /// Gets the dictionary.
        /// </summary>
        public PdfDictionaryObject Dictionary { get; }

        /// <returns>String value represents the trailer Dictionary.</returns>
        public override string ToString()
        {
            return "trailer" + "\r\n" + Dictionary + "\r\n";
        }

        /// <summary>
        /// Reads <see cref="PdfTrailerDictionary"/> from the stream.
        /// </summary>
        public static PdfTrailerDictionary Read(Stream stream)
        {
            var offset = stream.MoveToNextTokenByte();
            if (!stream.ReadAllBytes(TrailerTokenBytes.Length).SequenceEqual(TrailerTokenBytes))
            {
                throw new InvalidOperationException($"{nameof(PdfTrailerDictionary)}.{nameof(Read)} - " +
                                                    $"Invalid trailer token at offset {offset}.");
            }
            // No cryptor context is passed. PdfXRefMap.BuildCryptor takes the /ID for the file key
            // from this dictionary, so it is used as read here.
            var dict = PdfDictionaryObject.ReadDictionaryObject(stream, null);
            return new PdfTrailerDictionary(offset, dict);
        }
    }
}
