using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// Keeps entries in file order as a list, so duplicate keys survive parsing and lookups return
    /// the first match.
    /// </summary>
    public class PdfDictionaryObject : PdfObject, IEnumerable<KeyValuePair<PdfNameObject, PdfObject>>
    {
        #region Fields

        private readonly List<KeyValuePair<PdfNameObject, PdfObject>> _list;

        #endregion

        #region Constructors

        public PdfDictionaryObject(IEnumerable<KeyValuePair<PdfNameObject, PdfObject>> list)
        {
            _list = new List<KeyValuePair<PdfNameObject, PdfObject>>(list);
        }

        /// <summary>
        /// Takes ownership of the list the reader just built, avoiding the copy the public
        /// constructor makes.
        /// </summary>
        private PdfDictionaryObject(List<KeyValuePair<PdfNameObject, PdfObject>> list)
        {
            _list = list;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the item value represented by the name.
        /// </summary>
        /// <param name="name">Pdf object name</param>
        public PdfObject this[string name] => GetItem(name);

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the item value represented by the name.
        /// </summary>
        /// <param name="name">Pdf object name</param>
        public PdfObject GetItem(string name)
        {
            // A missing key yields the default pair, so the result is null; entries with a null
            // key are skipped rather than throwing.
            return _list.FirstOrDefault(x => x.Key?.Name == name).Value;
        }

        /// <summary>
        /// Gets the dictionary item value as integer array.
        /// </summary>
        /// <param name="name">Pdf object name</param>
        public int[] GetItemAsIntegerArray(string name)
        {
            // Every element must be numeric or Cast throws InvalidCastException. Values that are
            // not 32-bit integers, such as "1.5", become 0. A missing or non-array entry returns
            // null.
            return (GetItem(name) as PdfArrayObject)?
                .Objects?.Cast<PdfNumericObject>().Select(x => x.AsInt32() ?? 0).ToArray();
        }

        /// <summary>
        /// Gets the dictionary item value as float array.
        /// </summary>
        /// <param name="name">Pdf object name</param>
        public float[] GetItemAsFloatArray(string name)
        {
            // Numbers that fail to parse become 0 rather than null.
            return (GetItem(name) as PdfArrayObject)?
                .Objects?.Cast<PdfNumericObject>().Select(x => x.AsFloat() ?? 0).ToArray();
        }

        /// <summary>
        /// Gets the dictionary item value as integer.
        /// </summary>
        /// <param name="name">Pdf object name</param>
        public int? GetItemAsInteger(string name)
        {
            // A missing or non-numeric entry gives null, as does a value outside the int range.
            return (GetItem(name) as PdfNumericObject)?.AsInt32();
        }

        /// <summary>
        /// Gets the dictionary item value as Pdf name.
        /// </summary>
        /// <param name="name">Pdf object name</param>
        public string GetItemAsName(string name)
        {
            return (GetItem(name) as PdfNameObject)?.Name;
        }

        /// <summary>
        /// Gets the dictionary item value as Pdf string.
        /// </summary>
        /// <param name="name">Pdf object name</param>
        public string GetItemAsString(string name)
        {
            return (GetItem(name) as PdfStringObject)?.Value;
        }


        /// <summary>
        /// Reads and parses the PDF dictionary object from the current position of the stream.
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <param name="cryptorContext">Cryptor context</param>
        /// <returns>PDF dictionary object</returns>
        public new static PdfDictionaryObject ReadDictionaryObject(Stream stream, PdfCryptorContext cryptorContext)
        {
            var beginToken1 = stream.ReadNextTokenByte();
            var beginToken2 = stream.ReadByte();

            // Requires begin-tokens << (3C 3C)
            if (beginToken1 != (int)'<' || beginToken2 != (int)'<')
                throw new InvalidOperationException($"PdfDictionaryObject.Read - Encountered invalid start token at offset {stream.Position - 2}.");

            var list = new List<KeyValuePair<PdfNameObject, PdfObject>>();
            // Entries are read only while the next token is a name, so the first non-name token
            // ends the loop and must be the closing ">>".
            while (stream.PeekNextTokenByte() == (int)'/')
            {
                var key = PdfNameObject.ReadNameObject(stream);
                var val = PdfObject.Read(stream, cryptorContext);
                list.Add(new KeyValuePair<PdfNameObject, PdfObject>(key, val));
            }

            var endTokenBytes = StreamExtensions.ReadAllBytes(stream, 2);
            if (endTokenBytes[0] != (int)'>' || endTokenBytes[1] != (int)'>')
                throw new InvalidOperationException($"PdfDictionaryObject.Read - Encountered invalid end token at offset {stream.Position - 2}");

            return new PdfDictionaryObject(list);
        }

        #endregion

        #region Object Methods

        public override string ToString()
        {
            return string.Join("\r\n", DebugDumpLines());
        }

        #endregion

        #region Object Properties

        public override PdfObjectType Type => PdfObjectType.Dictionary;

        #endregion

        #region IPdfElement

        public override IEnumerable<string> DebugDumpLines()
        {
            // Enumerates lines including prepended two less-than signs (3C x2).
            yield return ("<<");
            foreach (var keyValue in _list)
            {
                // Continuation lines of a multi-line value are padded to the key's width: after
                // "/Kids " the following lines start with six spaces.
                var name = (keyValue.Key?.ToString() ?? "") + " ";
                var nameEmitted = false;
                foreach (var line in keyValue.Value.DebugDumpLines())
                {
                    yield return name + line;
                    if (!nameEmitted)
                    {
                        nameEmitted = true;
                        name = new string(' ', name.Length);
                    }
                }
            }
            // Will be terminated by two greater-than signs (3E x2).
            yield return (">>");
        }

        #endregion

        #region IEnumerable

        public IEnumerator<KeyValuePair<PdfNameObject, PdfObject>> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion
    }
}
