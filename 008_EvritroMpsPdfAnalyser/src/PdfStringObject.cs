/*
 * Represents a PDF string, either literal "(...)" or hexadecimal "<...>", kept as a LazyString.
 * When a cryptor context is attached, the first read of Value decrypts the raw bytes once and
 * replaces the stored text. The static readers consume the opening delimiter and decode escapes or
 * hex digits into raw bytes, and hex strings print as hex in ToString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Evritro.Mps.PdfAnalyser
{
    public class PdfStringObject : PdfObject
    {
        #region Private Fields

        /// <summary>
        /// Cleared on the first decryption, so the bytes are decrypted at most once.
        /// </summary>
        private PdfCryptorContext _cryptorContext;
        private LazyString _lazyString;
        /// <summary>
        /// Used only by ToString to choose hex output.
        /// </summary>
        private readonly bool _isHexString;

        #endregion

        #region Constructors

        public PdfStringObject(string value, PdfCryptorContext cryptoContext)
        {
            _lazyString = (LazyString)value;
            _cryptorContext = cryptoContext;
        }

        public PdfStringObject(byte[] bytes, PdfCryptorContext cryptoContext, bool isHexString = false)
        {
            _lazyString = (LazyString)bytes;
            _cryptorContext = cryptoContext;
            _isHexString = isHexString;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the string value.
        /// </summary>
        public string Value => _cryptorContext != null
            ? DecryptString()
            : _lazyString.GetString();

        /// <summary>
        /// These are the stored bytes; no decryption is applied here.
        /// </summary>
        internal byte[] HexBytes => _lazyString.GetRawBytes();

        #endregion

        #region Object Properties

        public override PdfObjectType Type => PdfObjectType.String;

        #endregion

        #region IPdfElement

        public override IEnumerable<string> DebugDumpLines()
        {
            yield return ToString();
        }

        #endregion

        #region Object Methods

        public override string ToString()
        {
            return _isHexString
                ? Utilities.BytesToHex(HexBytes)
                : Value;
        }

        #endregion

        #region Private Methods

        private string DecryptString()
        {
            // Interlocked.Exchange takes the context and leaves null in its place, so a later call
            // skips decryption and reads the stored text.
            var context = Interlocked.Exchange(ref _cryptorContext, null);
            var bytes = _lazyString.GetRawBytes();
            if (context != null && bytes != null)
            {
                try
                {
                    var decrypted = context.Decrypt(new ArraySegment<byte>(bytes));
                    _lazyString = new LazyString(decrypted);
                }
                catch (Exception ex)
                {
                    // The context is already cleared, so after a failure the undecrypted bytes are
                    // kept and decryption is not retried.
                    Logger.LogError("[PdfStringObject.DecryptString] Exception: " + ex.Message);
                }
            }
            return _lazyString.GetString();
        }

        public new static PdfStringObject ReadStringObject(Stream stream, PdfCryptorContext cryptorContext)
        {
            // The opening delimiter is consumed here, so both readers below start inside the
            // string.
            var head = stream.ReadNextTokenByte();
            if (head == (int)'(')
            {
                return new PdfStringObject(ReadStringParenthesesDelimited(stream), cryptorContext);
            }

            if (head == (int)'<')
            {
                // A second '<' for a dictionary was already ruled out by PdfObject.Read, so '<'
                // here opens a hex string.
                return new PdfStringObject(ReadStringAngleBracketsDelimited(stream), cryptorContext, isHexString: true);
            }

            // Requires head token parentheses “(” (28) or brackets << (3C).
            throw new InvalidOperationException($"PdfStringObject.Read - Encountered invalid openning token at offset {stream.Position - 1}.");
        }

        /// <summary>
        /// Reads a string inside parentheses.
        /// </summary>
        internal static byte[] ReadStringParenthesesDelimited(Stream stream)
        {
            const int StringMaxLength = 32767;
            // Starts at 1 because the opening '(' was already consumed.
            var parenthesesNestedCount = 1;
            var isEscaped = false;
            var bytes = new List<byte>();

            while (bytes.Count < StringMaxLength)
            {
                var curr = stream.ReadByte();
                if (curr == -1)
                {
                    throw new InvalidOperationException("PdfStringObject.Read - Unexpected end of stream.");
                }

                if (isEscaped)
                {
                    // A backslash followed by a line feed is a line continuation, so nothing is
                    // added.
                    if (curr == (int)'\n')
                    {
                        // Ignores newline after backslash.
                    }
                    else if (curr == (int)'\r')
                    {
                        // A backslash followed by CR or CR LF is also a line continuation. A
                        // following line feed is consumed; any other byte is pushed back.
                        var next = stream.ReadByte();
                        if (next != (int)'\n' && next != -1)
                            stream.Seek(-1, System.IO.SeekOrigin.Current);
                    }
                    else if (curr >= '0' && curr <= '7') // numeric value specified by 1, 2, or 3 octal digits
                    {
                        // Up to three octal digits are read. "\101" gives 1*64 + 0*8 + 1 = 65. In
                        // "\7x", the 'x' is pushed back and 7 is stored. "\400" (256) wraps to 0
                        // in the byte cast.
                        var decimalValue = curr - '0';
                        for (var digitCount = 1; digitCount < 3; ++digitCount)
                        {
                            var nextDigit = stream.ReadByte();
                            if (nextDigit < '0' || nextDigit > '7')
                            {
                                if (nextDigit != -1)
                                    stream.Seek(-1, SeekOrigin.Current);
                                break;
                            }
                            decimalValue = (decimalValue * 8) + (nextDigit - '0');
                        }
                        bytes.Add((byte)decimalValue);
                    }
                    else
                    {
                        byte c;
                        switch (curr)
                        {
                            case (int)'n':
                                c = (byte)'\n';
                                break;
                            case (int)'r':
                                c = (byte)'\r';
                                break;
                            case (int)'t':
                                c = (byte)'\t';
                                break;
                            case (int)'f':
                                c = (byte)'\f';
                                break;
                            case (int)'b':
                                c = (byte)'\b';
                                break;
                            // Escaped "\\", "\(", "\)" and any unknown escaped character keep the
                            // character itself and drop the backslash.
                            default:
                                c = (byte)curr;
                                break;
                        }
                        bytes.Add(c);
                    }
                    isEscaped = false;
                }
                else
                {
                    if (curr == (int)'\\')
                    {
                        isEscaped = true;
                    }
                    else if (curr == (int)'(')
                    {
                        // Unescaped parentheses adjust the nesting count and are kept; the string
                        // ends at the ')' that balances the opening one.
                        parenthesesNestedCount++;
                        bytes.Add((byte)curr);
                    }
                    else if (curr == (int)')')
                    {
                        // In "(a(b)c)", the inner '(' raises the count to 2 and its ')' lowers it
                        // to 1 and is kept. The final ')' reaches 0 and returns "a(b)c".
                        if (--parenthesesNestedCount == 0)
                        {
                            return bytes.ToArray();
                        }
                        bytes.Add((byte)curr);
                    }
                    else if (curr == '\r')
                    {
                        // An unescaped CR or CR LF is stored as one line feed.
                        bytes.Add((byte)'\n');
                        var next = stream.ReadByte();
                        if (next != (int)'\n' && next != -1)
                            stream.Seek(-1, SeekOrigin.Current);
                    }
                    else
                        bytes.Add((byte)curr);
                }
            }

            // Reached only after 32767 bytes without a balancing ')'.
            throw new InvalidOperationException("PdfStringObject.Read - String exceeded 32767 self limit.");
        }

        /// <summary>
        /// Reads a hex-decimal string inside a pair of angle brackets.
        /// </summary>
        internal static byte[] ReadStringAngleBracketsDelimited(Stream stream)
        {
            const int StringMaxLength = 32767;
            // Holds the pending high hex digit, with -1 meaning none, so digit pairs form bytes
            // across any whitespace between them.
            var hand = -1;
            var bytes = new List<byte>();

            while (bytes.Count < StringMaxLength)
            {
                var curr = stream.ReadByte();
                if (curr == -1)
                {
                    throw new InvalidOperationException("PdfStringObject.ReadBracketsDelimited - Unexpected end of stream.");
                }

                if (curr == (int)'>')
                {
                    if (hand != -1)
                    {
                        // An odd digit count pads the last digit with a low 0, so "<ABC>" becomes
                        // 0xAB followed by 0xC0.
                        bytes.Add((byte)(hand << 4));
                    }
                    return bytes.ToArray();
                }

                // Gives the digit value 0-15 for upper- or lower-case hex, or -1 for any other
                // byte.
                var hex = curr >= '0' && curr <= '9' ? curr - '0' :
                    curr >= 'A' && curr <= 'F' ? curr - 'A' + 10 :
                    curr >= 'a' && curr <= 'f' ? curr - 'a' + 10 : -1;

                if (hex != -1)
                {
                    if (hand == -1)
                    {
                        hand = hex;
                    }
                    else
                    {
                        bytes.Add((byte)((hand << 4) + hex));
                        hand = -1;
                    }
                }
                else if (!PdfCommon.IsWhitespace(curr))
                {
                    // Whitespace between digits is skipped; any other non-hex byte throws.
                    throw new InvalidOperationException($"PdfStringObject.Read - Invalid char '{(char)curr}' in hexadecimal string.");
                }
            }

            throw new InvalidOperationException("PdfStringObject.Read - String exceeded 32767 self limit.");
        }

        #endregion
    }
}
