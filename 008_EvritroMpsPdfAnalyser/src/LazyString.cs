using System;
using System.Linq;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// String with lazy evaluation, possiblly avoid tons of string creation when parsing.
    /// 
    /// This is a 'value type' in .Net, but is used as reference in this analyser only.
    /// </summary>
    public class LazyString
    {
        /// <summary>
        /// Cached decoded text. It is null for instances built from bytes until GetString first
        /// runs.
        /// </summary>
        private string _str;
        private readonly byte[] _bytes;

        /// <summary>
        /// Create a lazy string from an actual string
        /// </summary>
        /// <param name="str"></param>
        public LazyString(string str)
        {
            _str = str;
        }

        /// <summary>
        /// Create a lazy string from a byte[] source, this defer string creation 
        /// until the implicite conversion is needed.
        /// </summary>
        /// <param name="bytes"></param>
        public LazyString(byte[] bytes)
        {
            _bytes = bytes;
        }

        /// <summary>
        /// Do implicite conversions to string
        /// </summary>
        /// <param name="ls"></param>
        public static implicit operator string(LazyString ls)
        {
            // A null LazyString converts to a null string instead of throwing.
            return ls?.GetString();
        }

        /// <summary>
        /// Do implicite conversions from string
        /// </summary>
        /// <param name="str"></param>
        public static implicit operator LazyString(string str)
        {
            return new LazyString(str);
        }

        /// <summary>
        /// Do implicite conversions from bytes
        /// </summary>
        /// <param name="bytes"></param>
        public static implicit operator LazyString(byte[] bytes)
        {
            return new LazyString(bytes);
        }

        /// <summary>
        /// Get the string form
        /// </summary>
        /// <returns></returns>
        public string GetString()
        {
            // The bytes are decoded once and the result is kept. If both fields are null, the
            // result stays null and this line runs again on each call.
            _str = _str ?? Utilities.GetStringFromBytes(_bytes);
            return _str;
        }


        /// <summary>
        /// Get the origin raw bytes, will return null if the instance was constructed from a plain string.
        /// </summary>
        /// <returns></returns>
        public byte[] GetRawBytes()
        {
            // The bytes are returned as held, so changes made by the caller are visible to this
            // instance.
            return _bytes;
        }
    }
}
