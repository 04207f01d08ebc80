/*
 * Low-level helpers for the parser: hex and byte conversion, byte-to-string decoding with byte
 * order mark detection, a fast parser for PDF numeric tokens, and a forward byte-pattern search
 * over a stream. The search reads from the stream's current position and leaves the stream just
 * past a match. Repeated calls, as in PdfAnalyser's page-count fallback, therefore find successive
 * occurrences until -1 is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// Public shared methods
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Converts pairs of hex digits to bytes, e.g. "0A1F" gives {0x0A, 0x1F}. The length is
        /// halved with integer division, so an odd trailing digit is ignored. A non-hex pair makes
        /// Convert.ToByte throw.
        /// </summary>
        public static byte[] HexToBytes(string hex)
        {
            byte[] result = new byte[hex.Length/2];
            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = Convert.ToByte(hex.Substring(i + i, 2), 16);
            }

            return result;
        }

        /// <summary>
        /// Writes two uppercase digits per byte with no separator, and a null array gives an empty
        /// string.
        /// </summary>
        public static string BytesToHex(byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(bytes.Length*2);
            foreach (byte b in bytes)
            {
                int i = b >> 4;
                int j = b & 0x0F;
                // Nibbles 10 to 15 are offset from 'A' and the others from '0', so 0x3C gives '3'
                // then 'C'.
                sb.Append((char) (i + (i > 9 ? 'A' - 10 : '0')));
                sb.Append((char) (j + (j > 9 ? 'A' - 10 : '0')));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get string from a byte array, try Unicode encodings first, fallback to UTF-8 if not a BOM Unicode stream.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string GetStringFromBytes(byte[] bytes,Encoding fallbackEncoding = null)
        {
            if (bytes == null)
            {
                return null;
            }

            // Empty input is handled here, before the first byte is inspected.
            if (bytes.Length == 0)
            {
                return string.Empty;
            }

            // 'StreamReader' can try find a Unicode encoding with BOM
            // http://stackoverflow.com/questions/6484415/does-c-recognize-the-byte-order-mark
            if (bytes[0] == 0xEF || bytes[0] == 0xFF || bytes[0] == 0xFE)
            {
                // StreamReader is asked to detect the encoding only when the first byte could
                // start a UTF-8 or UTF-16 byte order mark. It strips a matching mark, and if no
                // mark matches it reads the bytes as UTF-8.
                using (var sr = new StreamReader(new MemoryStream(bytes), true))
                {
                    return sr.ReadToEnd();
                }
            }

            // Without such a leading byte, the given encoding, or UTF-8 by default, decodes the
            // bytes as they are.
            return (fallbackEncoding ?? Encoding.UTF8).GetString(bytes.ToArray());

        }

        /// <summary>
        /// Get a float number from bytes
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryParseNumber(List<byte> bytes, out float value)
        {
            value = 0;
            if (bytes == null || bytes.Count == 0)
            {
                return false;
            }

            // parse real
            bool? negative = null;
            // This is the index of the '.' in the token. The number of digits after it sets the
            // divisor.
            int? decimalPointPosition = null;
            long intValue = 0;
            try
            {
                for (int i = 0; i < bytes.Count; i++)
                {
                    int b = bytes[i];
                    if (b == '+' || b == '-')
                    {
                        // A sign is accepted only once and only as the first byte.
                        if (negative.HasValue || i > 0)
                        {
                            return false;
                        }
                        negative = b == '-';
                        continue;
                    }
                    if (b == '.')
                    {
                        if (decimalPointPosition.HasValue)
                        {
                            return false;
                        }
                        decimalPointPosition = i;
                        continue;
                    }
                    if (b == 'e')
                    {
                        // exponents, unlikely to have... use built-in parsing
                        return float.TryParse(Encoding.ASCII.GetString(bytes.ToArray()), out value);
                    }
                    // Any other non-digit rejects the token and leaves the value at 0.
                    if (b < '0' || b > '9')
                    {
                        return false;
                    }

                    // Digits accumulate as one integer, ignoring the point, so "-12.5" builds 125.
                    // Because the arithmetic is checked, an overflow throws into the catch below,
                    // which retries with float.TryParse.
                    intValue = checked(intValue*10 + (b - '0'));
                }

                if (negative == true)
                {
                    intValue = checked(0 - intValue);
                }

                if (decimalPointPosition == null)
                {
                    value = intValue;
                }
                else
                {
                    // The divisor gains one factor of ten per digit after the point, so "-12.5"
                    // gives -125 / 10 = -12.5 and "3." gives a divisor of 1. A lone sign or a lone
                    // point parses as 0 and succeeds. Ten or more fraction digits overflow the int
                    // divisor and fall back to float.TryParse.
                    int divisor = 1;
                    for (int i = decimalPointPosition.Value + 1; i < bytes.Count; i = checked(i + 1))
                    {
                        divisor = checked(divisor*10);
                    }

                    value = (float) intValue/divisor;
                }

                return true;
            }
            catch
            {
                // ignore the errors from above attempts, and user the not-so-efficient built-in parser as an attempt to get a value last...
                return float.TryParse(Encoding.ASCII.GetString(bytes.ToArray()), out value);
            }
        }

        /// <summary>
        /// Search a stream for a given pattern
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="pattern"></param>
        /// <returns>The offset of the start of match, -1 if not found</returns>
        public static long SearchStream(Stream stream, byte[] pattern)
        {
            // Position is read after the scan, so only seekable streams are accepted.
            if (stream == null || !stream.CanSeek)
            {
                throw new ArgumentException("stream must be a seekable stream");
            }

            // special case
            if (pattern == null || pattern.Length == 0)
            {
                // A null or empty pattern matches at once, without reading anything.
                return stream.Position;
            }

            // Holds the bytes that currently match a prefix of the pattern. Its count is the index
            // of the next pattern byte to compare.
            var sliding = new Queue<byte>(pattern.Length + 1);
            for (int b = stream.ReadByte(); b != -1; b = stream.ReadByte())
            {
                if (b == pattern[sliding.Count])
                {
                    sliding.Enqueue((byte) b);
                    if (sliding.Count == pattern.Length) // found
                    {
                        // Position is just past the match, so subtracting the pattern length gives
                        // the match's start.
                        return stream.Position - pattern.Length;
                    }
                }
                else
                {
                    const bool dequeLoop = true;
                    // On a mismatch the byte joins the window, and bytes are dropped from the
                    // front until what remains is again a prefix of the pattern, possibly empty.
                    // Searching "/Pages" in "//Pages": the second '/' fails against 'P', the
                    // window "//" shrinks to "/", and the scan goes on to find the match at offset
                    // 1.
                    sliding.Enqueue((byte) b);
                    while (dequeLoop && sliding.Count > 0)
                    {
                        sliding.Dequeue();
                        if (sliding.SequenceEqual(pattern.Take(sliding.Count)))
                        {
                            break;
                        }
                    }
                }
            }

            // When nothing matches, the stream is left at its end.
            return -1;
        }
    }
}
