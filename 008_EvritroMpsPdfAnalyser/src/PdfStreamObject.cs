/*
 * Wraps a PDF stream: its dictionary plus the encoded bytes. On first request it decrypts the
 * bytes if a cryptor context exists, runs the filters from /Filter in order, and caches the
 * result. Every caller then gets a fresh read-only view of that cache. For object streams (/Type
 * /ObjStm), GetObjectFromStream reads the number/offset header once, caches it, and parses the
 * object at a given index from the decoded data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evritro.Mps.PdfAnalyser.Filters;

namespace Evritro.Mps.PdfAnalyser
{
    public class PdfStreamObject : PdfObject
    {
        #region Private Fields

        /// <summary>
        /// Built on the first GetStreamDecoded call and reused after that.
        /// </summary>
        private MemoryStream _decodedStream;
        /// <summary>
        /// Parsed object-stream header, filled on first use.
        /// </summary>
        private ObjectStreamsInfo _objectStreamsInfo;
        private readonly PdfCryptorContext _cryptorContext;

        #endregion

        #region Constructors

        public PdfStreamObject(PdfDictionaryObject dictionary, Stream stream, PdfCryptorContext cryptorContext)
        {
            Dictionary = dictionary;
            Stream = stream;
            _cryptorContext = cryptorContext;

            // A single name becomes the filter directly, and an array becomes its names joined by
            // commas. For any other value, including a missing /Filter, Filter stays null and the
            // data passes through undecoded.
            var filterObj = Dictionary["/Filter"];
            if (filterObj is PdfNameObject filterNameObj)
                Filter = filterNameObj.Name;
            else if (filterObj is PdfArrayObject filterObjArray)
                Filter = string.Join(",", filterObjArray.Objects.OfType<PdfNameObject>().Select(x => x.Name));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the stream dictionary object.
        /// </summary>
        public PdfDictionaryObject Dictionary { get; }

        /// <summary>
        /// Gets the encoded stream.
        /// </summary>
        protected Stream Stream { get; }

        /// <summary>
        /// Gets the filter name.
        /// </summary>
        public string Filter { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the decoded stream.
        /// </summary>
        /// <param name="resolver">Resolves indirest object references</param>
        public Stream GetStreamDecoded(IPdfObjectResolver resolver)
        {
            // Each call wraps the same cached buffer in a new non-writable stream. Callers get
            // their own position and can dispose their copy without affecting the cache.
            _decodedStream = _decodedStream ?? Decode();
            return new MemoryStream(_decodedStream.GetBuffer(), 0, (int)_decodedStream.Length, false);
        }

        #endregion

        #region Object Properties

        public override PdfObjectType Type => PdfObjectType.Stream;

        #endregion

        #region IPdfElement

        public override IEnumerable<string> DebugDumpLines()
        {
            foreach (var line in Dictionary.DebugDumpLines())
            {
                yield return line;
            }
            yield return "stream";
            yield return "...";
            yield return "endstream";
        }

        #endregion

        #region Object Methods

        public override string ToString()
        {
            return string.Join("\r\n", DebugDumpLines());
        }

        #endregion

        #region Private Methods

        private MemoryStream Decode()
        {
            // The using disposes whichever stream was chosen. With no cryptor context that is the
            // stored Stream itself, and the cache above keeps this path from running a second
            // time.
            using (var inputRaw = _cryptorContext?.Decrypt(Stream) ?? Stream)
            {
                MemoryStream mergedOutput = null;
                // A null Filter becomes a single empty name, which takes the pass-through case.
                // For "/ASCII85Decode,/FlateDecode", the ASCII85 output is fed to Flate.
                foreach (var name in (Filter ?? "").Split(','))
                {
                    // Only the first filter reads the raw input; each later one reads the previous
                    // output.
                    mergedOutput = Decode(mergedOutput ?? inputRaw, name);
                }
                return mergedOutput;
            }
        }

        private MemoryStream Decode(Stream input, string filterName)
        {
            switch (filterName)
            {
                // Flate and LZW output is passed through the predictor from /DecodeParms when one
                // applies; otherwise it is returned as is.
                case "/FlateDecode":
                {
                    var decoded = Deflate.Instance.Decode(input);
                    var predictor = GetPredictor();
                    return predictor?.Decode(decoded) ?? decoded;
                }
                case "/ASCIIHexDecode":
                    return ASCIIHex.Instance.Decode(input);
                case "/ASCII85Decode":
                    return ASCII85.Instance.Decode(input);
                case "/LZWDecode":
                {
                    var decoded = LZW.Instance.Decode(input);
                    var predictor = GetPredictor();
                    return predictor?.Decode(decoded) ?? decoded;
                }
                case "/RunLengthDecode":
                    return RunLength.Instance.Decode(input);
                case "/DCTDecode":
                    return DCT.Instance.Decode(input);
                case null:
                case "":
                    // A memory stream input is wrapped without copying. The view covers its buffer
                    // from index 0 to Length, whatever its current position.
                    if (input is MemoryStream inputMemStream)
                        return new MemoryStream(inputMemStream.GetBuffer(), 0, (int)inputMemStream.Length, false, true);

                    var memStream = new MemoryStream();
                    input.CopyTo(memStream);
                    // The copy is rewound so the next reader starts at its first byte.
                    memStream.Position = 0;
                    return memStream;
            }

            // Any other filter name throws and stops decoding, including an empty entry from an
            // array with non-name items.
            throw new InvalidOperationException("PdfStreamObject.Decode - Not supported filter " + filterName + ".");
        }

        /// <summary>
        /// Returns the predictor of the stream object. May returns null if not specified.
        /// </summary>
        private Predictor GetPredictor()
        {
            // Only a direct dictionary is used. A reference or an array in /DecodeParms yields no
            // predictor.
            var decodeParams = Dictionary["/DecodeParms"] as PdfDictionaryObject;
            if (decodeParams != null)
            {
                // Missing parameters default to 1, except bits per component, which defaults to 8.
                // Predictor 1 means no prediction, so null is returned.
                var predictor = decodeParams.GetItemAsInteger("/Predictor") ?? 1;
                var columns = decodeParams.GetItemAsInteger("/Columns") ?? 1;
                var colors = decodeParams.GetItemAsInteger("/Colors") ?? 1;
                var bitsPerComponent = decodeParams.GetItemAsInteger("/BitsPerComponent") ?? 8;
                if (predictor > 1 && columns > 0 && colors > 0 && bitsPerComponent > 0)
                {
                    // The third argument is bits per pixel rounded up to whole bytes. RGB at 8
                    // bits gives (3*8+7)/8 = 3, and one 1-bit color gives (1+7)/8 = 1.
                    return new Predictor(predictor, columns, (colors * bitsPerComponent + 7) / 8);
                }
            }
            return null;
        }

        /// <summary>
        /// Extracts an object directly from this object stream. Avoids extra array allocations for byte streams.
        /// </summary>
        /// <param name="index">The index to fetch from the set of objects defined by the current object</param>
        /// <param name="resolver">Resolves indirect object references</param>
        /// <exception cref="ArgumentOutOfRangeException">Index exceeded defined objects</exception>
        /// <remarks>
        /// The objects in the stream get processed as needed.
        /// </remarks>
        internal PdfIndirectObject GetObjectFromStream(int index, IPdfObjectResolver resolver)
        {
            // The header is parsed and validated once, so a bad /Type, /N or /First throws on
            // every call.
            var streamsInfo = GetObjectStreamsInfo(resolver);
            if (index < 0 || index >= streamsInfo.Count)
                throw new ArgumentOutOfRangeException(nameof(index));

            var objectNumber = streamsInfo.ObjectNumbers[index];
            // Header offsets are relative to /First. With /First 20 and an entry offset of 15, the
            // object is read at position 35.
            var objectOffset = streamsInfo.ObjectOffsets[index] + streamsInfo.First;

            using (var stream = GetStreamDecoded(resolver))
            {
                stream.Position = objectOffset;

                // No cryptor context is passed, so strings read from the decoded object stream are
                // not decrypted again.
                var contentObj = Read(stream, null);

                return new PdfIndirectObject(-1L, objectNumber, 0)
                {
                    Object = contentObj
                };
            }
        }

        private ObjectStreamsInfo GetObjectStreamsInfo(IPdfObjectResolver resolver)
        {
            if (_objectStreamsInfo != null)
                return _objectStreamsInfo;

            // /Extends is read and stored in the cached info, but nothing shown here reads it.
            var type = Dictionary.GetItemAsName("/Type");
            var count = Dictionary.GetItemAsInteger("/N");
            var first = Dictionary.GetItemAsInteger("/First");
            var extends = Dictionary.GetItem("/Extends") as PdfObjectReference;

            if (type != "/ObjStm")
                throw new InvalidOperationException("PdfStreamObject.GetObjectFromStream - '/Type' must be '/ObjStm'.");

            if (!count.HasValue)
                throw new InvalidOperationException("PdfStreamObject.GetObjectFromStream - '/N' is required as the number of indirect objects stored in the stream.");

            if (!first.HasValue)
                throw new InvalidOperationException("PdfStreamObject.GetObjectFromStream - '/First' is required as byte offset in the stream.");

            if (count.Value < 0)
                throw new InvalidOperationException("PdfStreamObject.GetObjectFromStream - '/N' must not be negative.");

            if (first.Value < 0)
                throw new InvalidOperationException("PdfStreamObject.GetObjectFromStream - '/First' must not be negative.");

            Int32[] objectIds;
            Int32[] objectOffsets;

            using (var stream = GetStreamDecoded(resolver))
            {
                // /First may equal the length, which gives a header with no object data after it.
                if (first.Value > stream.Length)
                    throw new InvalidOperationException("PdfStreamObject.GetObjectFromStream - '/First' exceeds the stream length.");

                // The header is exactly the first /First bytes, holding whitespace-separated pairs
                // of object number and offset.
                var headerBytes = stream.ReadAllBytes(first.Value);
                var header = ReadIntegers(headerBytes).ToArray();

                // Each object needs two integers. "10 0 11 52" holds four integers, so /N 2 passes
                // and /N 3 throws.
                if (count.Value > header.Length / 2)
                    throw new InvalidOperationException("PdfStreamObject.GetObjectFromStream - '/N' exceeds the number of entries in the stream header.");

                objectIds = new Int32[count.Value];
                objectOffsets = new Int32[count.Value];

                for (int i = 0; i < count.Value; ++i)
                {
                    objectIds[i] = header[i * 2];
                    objectOffsets[i] = header[i * 2 + 1];
                }
            }

            _objectStreamsInfo = new ObjectStreamsInfo
            {
                Count = count.Value,
                First = first.Value,
                ObjectNumbers = objectIds,
                ObjectOffsets = objectOffsets,
                Extends = extends
            };

            return _objectStreamsInfo;
        }

        /// <summary>
        /// Parses non-negative decimal integers separated by whitespace. -1 marks "no digits
        /// pending". Parsing stops at the first byte that is neither a digit nor whitespace, so any
        /// later numbers are dropped.
        /// </summary>
        private IEnumerable<int> ReadIntegers(byte[] buffer)
        {
            var sum = -1;
            foreach (var b in buffer)
            {
                if (b >= (int)'0' && b <= (int)'9')
                {
                    if (sum == -1)
                        sum = b - (int)'0';
                    else
                        sum = (sum * 10) + (b - (int)'0');
                }
                else
                {
                    if (!PdfCommon.IsWhitespace(b))
                        break;

                    if (sum != -1)
                        yield return sum;
                    sum = -1;
                }
            }
            // Emits a final number when the buffer ends on a digit rather than on whitespace.
            if (sum != -1)
                yield return sum;
        }

        /// <summary>
        /// Cached object-stream header: the count, the /First base offset, and parallel arrays
        /// where index i holds the object number and relative offset.
        /// </summary>
        private class ObjectStreamsInfo
        {
            public int Count;
            public int First;
            public int[] ObjectNumbers;
            public int[] ObjectOffsets;
            public PdfObjectReference Extends;
        }

        #endregion
    }
}
