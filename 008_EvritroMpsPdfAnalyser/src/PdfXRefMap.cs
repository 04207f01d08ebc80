using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evritro.Mps.PdfAnalyser.Crypto;

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// PDF XREF Map is the map of PDF objects in the file. It contains cross-reference tables
    /// and cross-reference stream(starting from Version 1.5).
    /// </summary>
    /// <remarks>
    /// PDF Specs 7.5.4 Cross-Reference Table
    /// </remarks>
    public class PdfXRefMap : IPdfObjectResolver, IPdfCryptor
    {
        /// <summary>
        /// Object location type.
        /// </summary>
        public enum ObjectAddressType
        {
            /// <summary>
            /// Representing free object.
            /// </summary>
            FreeObject = 0,

            /// <summary>
            /// Representing an object in a file.
            /// </summary>
            FileOffset = 1,

            /// <summary>
            /// Representing an object in an object stream.
            /// </summary>
            InObjectStream = 2,
        }

        /// <summary>
        /// Key of Map. The same Id with different generations gives separate entries.
        /// </summary>
        public struct ObjectKey
        {
            public int Id;
            public int Generation;

            public override string ToString()
            {
                return $"{Id} {Generation}";
            }
        }

        /// <summary>
        /// Value1 and Value2 are read according to Type: Offset and Generation for FileOffset,
        /// ObjectStreamId and IndexInObjectStream for InObjectStream. Both are int, so offsets
        /// above int.MaxValue cannot be held.
        /// </summary>
        public class ObjectAddress
        {
            public ObjectAddressType Type;
            public int Value1;
            public int Value2;

            public ObjectAddress(ObjectAddressType type, int value1, int value2)
            {
                Type = type;
                Value1 = value1;
                Value2 = value2;
            }

            public int ObjectStreamId => Value1;

            public int IndexInObjectStream => Value2;

            public int Offset => Value1;

            public int Generation => Value2;

            public override string ToString()
            {
                return $"{Type} {Value1} {Value2}";
            }
        }

        private readonly PdfHeader _header;
        private readonly Stream _stream;

        /// <summary>
        /// Object streams keyed by object number, so each is resolved once per map. A failed lookup
        /// is stored as null and throws again on later use without rereading.
        /// </summary>
        private readonly Dictionary<int, PdfStreamObject> _objStreamCache
                = new Dictionary<int, PdfStreamObject>();

        /// <summary>
        /// Constructor.
        /// </summary>
        private PdfXRefMap(PdfHeader header, Stream stream)
        {
            _header = header;
            _stream = stream;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PdfXRefMap(PdfIndirectObject xrefIndirectObject, PdfHeader header, Stream stream)
            : this(header, stream)
        {
            // Dictionary must be set before BuildMap, which reads /Type, /Size, /W and /Index from
            // it.
            XRef = xrefIndirectObject ?? throw new ArgumentNullException(nameof(xrefIndirectObject));
            var streamDictionaryObject = (xrefIndirectObject.Object as PdfStreamObject)?.Dictionary;
            Dictionary = streamDictionaryObject ?? throw new ArgumentException($"{nameof(xrefIndirectObject)} is not a stream object");

            // Map has to exist before BuildCryptor, which resolves /Encrypt through it.
            Map = BuildMap(xrefIndirectObject.Object as PdfStreamObject);
            Cryptor = BuildCryptor();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PdfXRefMap(PdfXRefTable xrefTable, PdfHeader header, Stream stream)
            : this(header, stream)
        {
            XRef = xrefTable;
            // Null when the table has no trailer; then no cryptor is built and Build does not
            // follow /Prev.
            Dictionary = xrefTable.FollowingTrailer?.Dictionary;

            Map = BuildMap(xrefTable);
            Cryptor = BuildCryptor();
        }

        /// <summary>
        /// The address where this XRefMap was built.
        /// </summary>
        public IPdfAddressable XRef { get; }

        /// <summary>
        /// PDF object address information dictionary.
        /// </summary>
        public PdfDictionaryObject Dictionary { get; }

        /// <summary>
        /// Map of associations between present indirect object and the address where the object is.
        /// This property consists of data acquired from Xref Table and Xref Stream.
        /// </summary>
        /// <remarks>
        /// PDF Specs 7. 5.4.1 Cross-Reference Table Overview
        /// </remarks>
        public Dictionary<ObjectKey, ObjectAddress> Map { get; }

        /// <summary>
        /// Cryptor used to decrypt a protected document.
        /// </summary>
        public IPdfCryptor Cryptor { get; private set; }

        /// <summary>
        /// linked XRef Tables.
        /// </summary>
        /// <remarks>
        /// PDF Specs 7.5.5.File Trailer / Linearized
        /// https://stackoverflow.com/a/8010129
        /// </remarks>
        public PdfXRefMap PrevMap { get; set; }

        /// <summary>
        /// permission to the resolved document for example read, print, edit ect.
        /// </summary>
        public string PdfPermissions { get; internal set; }

        /// <summary>
        /// Resolves a PDF object reference. In order to find the object, search all XRef Tables and XRef Streams in the current PDF file.
        /// </summary>
        /// <param name="reference"></param>
        /// <returns></returns>
        public PdfIndirectObject Resolve(PdfObjectReference reference)
        {
            // Searches this map and then each PrevMap in turn, so the newest entry for a key wins.
            var address = FindObjectAddress(reference.ObjectNumber, reference.ObjectGeneration);
            if (address == null || address.Type == ObjectAddressType.FreeObject)
            {
                return null;
            }

            PdfIndirectObject obj = null;
            // Xref offsets count from the '%PDF-' header, so any bytes before it shift every
            // object.
            if (address.Type == ObjectAddressType.FileOffset)
            {
                // Remember the stream position
                var savedPosition = _stream.Position;

                // Seek to the object offset
                _stream.Seek(_header.Offset + address.Offset, SeekOrigin.Begin);
                // This map is passed as resolver, so the read may call Resolve again on the same
                // stream; restoring the position keeps such nested reads from disturbing the outer
                // one.
                obj = PdfIndirectObject.Read(_stream, this, Cryptor);

                // Restore the stream position
                _stream.Seek(savedPosition, SeekOrigin.Begin);
            }
            else if (address.Type == ObjectAddressType.InObjectStream)
            {
                // The object stream itself is looked up with generation 0 through a recursive
                // Resolve.
                if (!_objStreamCache.TryGetValue(address.ObjectStreamId, out var objStm))
                {
                    // Cache not found, load the object and store it to the cache dictionary
                    objStm = (Resolve(new PdfObjectReference(address.ObjectStreamId, 0))?.Object as PdfStreamObject);
                    _objStreamCache[address.ObjectStreamId] = objStm;
                }

                if (objStm == null)
                {
                    throw new InvalidOperationException($"{nameof(PdfXRefMap)}.{nameof(Resolve)} - " +
                                                        $"Cannot resolve object stream of id {address.ObjectStreamId}.");
                }

                obj = objStm.GetObjectFromStream(address.IndexInObjectStream, this);
            }
            // Guards against an entry that leads to a different object; a null result is returned
            // as it is.
            if (obj != null && obj.ObjectNumber != reference.ObjectNumber)
            {
                throw new InvalidOperationException($"{nameof(PdfXRefMap)}.{nameof(Resolve)} - " +
                                                    "Resolved object has wrong object number.");
            }

            return obj;
        }

        /// <summary>
        /// Decrypts the data.
        /// </summary>
        /// <param name="objectId">Identifier for the object.</param>
        /// <param name="objectGeneration">The object generation.</param>
        /// <param name="data">source data.</param>
        /// <returns></returns>
        public byte[] Decrypt(int objectId, int objectGeneration, ArraySegment<byte> data)
        {
            // Throws instead of returning null when there is no cryptor, so it should only be
            // reached for encrypted documents.
            var decrypted = this.Cryptor?.Decrypt(objectId, objectGeneration, data);
            if (decrypted == null)
            {
                throw new InvalidOperationException($"{nameof(PdfXRefMap)}.{nameof(Decrypt)} - " +
                                                    "Unable to decrypt protected document.");
            }
            return decrypted;
        }

        /// <summary>
        /// Decrypts the data.
        /// </summary>
        /// <param name="objectId">Identifier for the object.</param>
        /// <param name="objectGeneration">The object generation.</param>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        public Stream Decrypt(int objectId, int objectGeneration, Stream stream)
        {
            // Same rule as the byte overload.
            var decrypted = this.Cryptor?.Decrypt(objectId, objectGeneration, stream);
            if (decrypted == null)
            {
                throw new InvalidOperationException($"{nameof(PdfXRefMap)}.{nameof(Decrypt)} - " +
                                                    "Unable to decrypt protected document.");
            }
            return decrypted;
        }

        /// <summary>
        /// Builds the XRefMap for the specified PDF file.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="header"></param>
        /// <param name="startxref"></param>
        /// <returns></returns>
        public static PdfXRefMap Build(Stream stream, PdfHeader header, long startxref)
        {
            // Offsets already read; a /Prev chain that loops back ends at the repeated offset
            // instead of looping forever.
            var visitedOffsets = new HashSet<long>();
            PdfXRefMap first = null;
            PdfXRefMap last = null;
            // The chain runs from the newest section at startxref to older ones through /Prev.
            long? next = startxref;

            // load offset of the previous Xref Map offset, following each offset once
            while (next.HasValue && visitedOffsets.Add(next.Value))
            {
                var current = ReadMapAt(stream, header, next.Value);
                if (current == null)
                {
                    // An offset starting with neither 'x' nor a digit ends the chain; maps read so
                    // far are kept.
                    break;
                }

                if (last == null)
                {
                    first = current;
                }
                else
                {
                    last.PrevMap = current;
                }

                last = current;
                next = current.Dictionary?.GetItemAsInteger("/Prev");
            }

            // Retry the cryptor once the older maps are linked, as the encryption dictionary may lie in one of them
            if (first != null && first.Cryptor == null && first.PrevMap != null)
            {
                // While the first map was constructed its PrevMap was still null, so only its own
                // entries could be searched for /Encrypt.
                first.Cryptor = first.BuildCryptor();
            }

            // Null when the offset at startxref holds no recognizable xref section.
            return first;
        }

        private static PdfXRefMap ReadMapAt(Stream stream, PdfHeader header, long startxref)
        {
            PdfXRefMap result = null;
            // startxref, like every xref offset, is relative to the header.
            stream.Seek(header.Offset + startxref, SeekOrigin.Begin);
            var firstByte = stream.PeekNextTokenByte();
            if (firstByte == 'x')
            {
                var xrefTable = PdfXRefTable.Read(stream);

                // Skip comments
                while (stream.PeekNextTokenByte() == '%')
                {
                    // Comments between the table and the trailer are skipped so the 't' check sees
                    // the next real token.
                    PdfComment.Read(stream);
                }

                // Try to read trailer
                if (stream.PeekNextTokenByte() == 't')
                {
                    var trailerDictionary = PdfTrailerDictionary.Read(stream);
                    xrefTable.FollowingTrailer = trailerDictionary;
                }

                // Build XRefMap
                result = new PdfXRefMap(xrefTable, header, stream);
            }
            else if (firstByte >= '0' && firstByte <= '9')
            {
                // Read with neither resolver nor cryptor, since no map exists yet to resolve or
                // decrypt with.
                result = new PdfXRefMap(PdfIndirectObject.Read(stream, null, null), header, stream);
            }

            return result;
        }

        public override string ToString()
        {
            return $"PdfXRefMap count:{Map.Count}";
        }

        /// <summary>
        /// Finds the specified object in the dictionary and returns the address of the object.
        /// </summary>
        private ObjectAddress FindObjectAddress(int objectNumber, int objectGeneration)
        {
            // Recursion depth equals the number of linked maps.
            var key = new ObjectKey { Id = objectNumber, Generation = objectGeneration };

            if (Map.TryGetValue(key, out var ret))
            {
                // Return object address when it is found in the current XRef Table and XRef Stream.
                return ret;
            }

            // In case the object address is not in current XRef Table and XRef Stream, search in the previous one.
            return PrevMap?.FindObjectAddress(objectNumber, objectGeneration);
        }

        /// <summary>
        /// Builds XRef Stream table from the specified stream object and returns it.
        /// </summary>
        /// <remarks>
        /// Xref Stream is the PDF object with the type of 'Stream'.
        /// The stream and the address dictionary of this object are called Xref Stream and Xref Stream Table.
        /// </remarks>
        private Dictionary<ObjectKey, ObjectAddress> BuildMap(PdfStreamObject streamObject)
        {
            var type = Dictionary.GetItemAsName("/Type");
            var size = Dictionary.GetItemAsInteger("/Size");
            var widths = Dictionary.GetItemAsIntegerArray("/W");
            var index = Dictionary.GetItemAsIntegerArray("/Index");

            if (type != "/XRef")
            {
                throw new InvalidOperationException($"{nameof(PdfXRefMap)}.{nameof(BuildMap)} - " +
                                                    "'/Type' is not '/XRef'.");
            }

            if (!size.HasValue)
            {
                throw new InvalidOperationException($"{nameof(PdfXRefMap)}.{nameof(BuildMap)} - " +
                                                    "'/Size' not found.");
            }

            if (widths == null)
            {
                throw new InvalidOperationException($"{nameof(PdfXRefMap)}.{nameof(BuildMap)} - " +
                                                    "'/W' array not found.");
            }

            // Without /Index the stream covers objects 0 to Size - 1 in one subsection.
            if (index == null)
            {
                index = new[] { 0, size.Value };
            }
            else if (index.Length % 2 == 1)
            {
                // /Index holds pairs of first object number and count.
                throw new InvalidOperationException($"{nameof(PdfXRefMap)}.{nameof(BuildMap)} - " +
                                                    "'/Index' array items are not in pair.");
            }

            var map = new Dictionary<ObjectKey, ObjectAddress>();
            // /W needs at least three entries. Example: /W [1 2 1] gives 4-byte entries, and bytes
            // 01 00 1A 00 decode to FileOffset, 26, 0.
            var elementLen = widths.Sum();
            var elementBin = new byte[elementLen];

            // Decoded with no cryptor context.
            using (var decodedStream = streamObject.GetStreamDecoded(null))
            {
                for (var indexOfIndex = 0; indexOfIndex < index.Length; indexOfIndex += 2)
                {
                    var id = index[indexOfIndex + 0];
                    var elementCount = index[indexOfIndex + 1];
                    // Object numbers run on from the subsection's first number; a short read
                    // throws.
                    for (var idx = 0; idx < elementCount; idx++)
                    {
                        if (decodedStream.ReadAllBytes(elementBin) != elementLen)
                        {
                            throw new InvalidOperationException($"{nameof(PdfXRefMap)}.{nameof(BuildMap)} - " +
                                                                $"Cannot read cross-reference stream data entry.");
                        }

                        var value1 = ReadColumn1(elementBin, widths);
                        var value2 = ReadColumn2(elementBin, widths);
                        var value3 = ReadColumn3(elementBin, widths);

                        // Entries inside an object stream are keyed with generation 0, others with
                        // the third field. A later entry with the same key overwrites an earlier
                        // one.
                        var objId = value1 == ObjectAddressType.InObjectStream ? 0 : value3;
                        var key = new ObjectKey { Id = id + idx, Generation = objId };

                        map[key] = new ObjectAddress(value1, value2, value3);
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// Builds cross-reference tables from XRef table.
        /// </summary>
        private Dictionary<ObjectKey, ObjectAddress> BuildMap(PdfXRefTable xrefTable)
        {
            // Flag 'n' marks an object in use; any other flag is stored as FreeObject, which
            // Resolve turns into null.
            var map = new Dictionary<ObjectKey, ObjectAddress>();
            foreach (var xrefTableSection in xrefTable.Sections)
            {
                for (var i = 0; i < xrefTableSection.Count; i++)
                {
                    var row = xrefTableSection.Rows[i];

                    var key = new ObjectKey
                    {
                        Id = xrefTableSection.Start + i,
                        Generation = row.Generation
                    };

                    var address = new ObjectAddress(
                        row.Flag == 'n' ? ObjectAddressType.FileOffset : ObjectAddressType.FreeObject,
                        row.Offset,
                        row.Generation);

                    // A repeated key keeps the last row.
                    map[key] = address;
                }
            }
            return map;
        }

        private IPdfCryptor BuildCryptor()
        {
            // /Encrypt is only taken when it is an indirect reference.
            var encryptReference = Dictionary?.GetItem("/Encrypt") as PdfObjectReference;
            var idObject = Dictionary?["/ID"];

            // Identifier array. The first element is used to compute file key.
            var hexBytes = (idObject as PdfStringObject)?.HexBytes ??
                        ((idObject as PdfArrayObject)?.Objects?.FirstOrDefault() as PdfStringObject)?.HexBytes;

            // PdfPermissions is left unset on this path.
            if (hexBytes == null || encryptReference == null)
            {
                // Document is not encrypted
                return null;
            }

            // Runs while Cryptor is still null, so the encryption dictionary is read without
            // decryption.
            var indirectObject = Resolve(encryptReference);
            var encryptDict = indirectObject?.Object as PdfDictionaryObject;

            var standard = encryptDict == null ? null : new PdfCryptorStandard(encryptDict, hexBytes);

            // "All" when the dictionary cannot be resolved, "Cannot Open" when IsValid is false,
            // "View" when no permission bit is set, otherwise the flag names.
            PdfPermissions = standard == null
                                ? "All"
                                : !standard.IsValid
                                ? "Cannot Open"
                                : standard.PdfPermissions == (PdfPermission)0
                                    ? "View"
                                    : standard.PdfPermissions.ToString();

            return standard;
        }

        private static ObjectAddressType ReadColumn1(byte[] data, int[] widths)
        {
            // A zero-width type field means every entry is type 1, a file offset.
            return widths[0] == 0 ? ObjectAddressType.FileOffset : (ObjectAddressType)ReadInteger(data, 0, widths[0]);
        }

        private static int ReadColumn2(byte[] data, int[] widths)
        {
            return ReadInteger(data, widths[0], widths[1]);
        }

        private static int ReadColumn3(byte[] data, int[] widths)
        {
            return ReadInteger(data, widths[0] + widths[1], widths[2]);
        }

        /// <summary>
        /// Big-endian: bytes 01 2C give 1 * 256 + 44 = 300. Zero length gives 0; more than four
        /// bytes wrap in an unchecked int.
        /// </summary>
        private static int ReadInteger(byte[] data, int offset, int length)
        {
            var result = 0;
            for (var i = 0; i < length; i++)
            {
                result = result * 256 + data[offset + i];
            }
            return result;
        }
    }
}
