/*
 * Decodes LZW-compressed data as used by PDF: codes start at 9 bits and widen up to 12 as the
 * table grows, 256 clears the table and 257 ends the data. Decode builds a fresh StatefulLZW per
 * call, so the code table and bit buffer are never shared between streams. Its loop pulls codes
 * from GetNextCode, writes each code's byte string and grows the table through AddCode.
 */
using System;
using System.IO;

namespace Evritro.Mps.PdfAnalyser.Filters
{
    public class LZW : IFilter
    {
        public static readonly IFilter Instance = new LZW();

        public MemoryStream Decode(Stream stream)
        {
            return new StatefulLZW().Decode(stream);
        }

        private class StatefulLZW
        {
            private const int RESET = 256;
            private const int EOD = 257;

            /// <summary>
            /// Indexed by code width minus 9 to keep the low 9 to 12 bits of the buffer.
            /// </summary>
            private static readonly int[] _masks = new[] { 0x1ff, 0x3ff, 0x7ff, 0xfff };

            private byte[][] _codeBook;
            private int _codeBookEntries;
            private int _bitsToGet;
            private int _bufferedData;
            private int _bufferedBits;

            public MemoryStream Decode(Stream stream)
            {
                var outStream = new MemoryStream();

                _bufferedData = 0;
                _bufferedBits = 0;

                ResetDictionary();

                byte[] oldBytes = null;

                for (var code = GetNextCode(stream); code != EOD; code = GetNextCode(stream))
                {
                    if (code == RESET)
                    {
                        ResetDictionary();
                        // With no previous string, the first code after a reset adds no table
                        // entry.
                        oldBytes = null;
                    }
                    else if (code < _codeBookEntries)
                    {
                        var newBytes = _codeBook[code];
                        outStream.Write(newBytes, 0, newBytes.Length);
                        AddCode(oldBytes, newBytes[0]);
                        oldBytes = newBytes;
                    }
                    else if (code == _codeBookEntries)
                    {
                        if (oldBytes == null)
                        {
                            throw new InvalidOperationException("State error - OldBytes missing");
                        }

                        AddCode(oldBytes, oldBytes[0]);
                        oldBytes = _codeBook[code];
                        outStream.Write(oldBytes, 0, oldBytes.Length);
                    }
                    else
                    {
                        throw new InvalidOperationException($"State error - Unexpected code {code}. Should always less or equal to code book entry count.");
                    }
                }

                return new MemoryStream(outStream.GetBuffer(), 0, (int)outStream.Length, false, true);
            }

            private void ResetDictionary()
            {
                _codeBook = new byte[4096][];
                for (var i = 0; i < RESET; i++)
                {
                    _codeBook[i] = new[] { (byte)i };
                }

                // Codes 256 and 257 are the reset and end codes, so the first new string gets code
                // 258.
                _codeBookEntries = 258;
                _bitsToGet = 9;
            }

            private void AddCode(byte[] existingCode, byte b)
            {
                // Nothing is added right after a reset or once all 4096 codes, the 12-bit limit,
                // are used.
                if (existingCode == null || _codeBookEntries > 4095) return;

                var len = existingCode.Length;
                var newCode = new byte[len + 1];
                Array.Copy(existingCode, 0, newCode, 0, len);
                newCode[len] = b;
                _codeBook[_codeBookEntries++] = newCode;

                // The width grows when the count reaches 511, 1023 or 2047, one entry before 9, 10
                // or 11 bits stop being enough, so the next code is already read at the wider
                // size.
                if (_codeBookEntries == 511)
                {
                    _bitsToGet = 10;
                }
                else if (_codeBookEntries == 1023)
                {
                    _bitsToGet = 11;
                }
                else if (_codeBookEntries == 2047)
                {
                    _bitsToGet = 12;
                }
            }

            private int GetNextCode(Stream stream)
            {
                while (_bufferedBits < _bitsToGet)
                {
                    var value = stream.ReadByte();
                    // Running out of input before a full code is treated as the end code.
                    if (value == -1) return EOD;
                    _bufferedData = (_bufferedData << 8) | value;
                    _bufferedBits += 8;
                }

                // Takes the oldest unread bits. For example, at 9 bits the bytes 0x80 0x00 fill
                // the buffer to 0x8000 with 16 bits, and shifting right by 7 gives 256, the reset
                // code.
                var code = (_bufferedData >> (_bufferedBits - _bitsToGet)) & _masks[_bitsToGet - 9];
                _bufferedBits -= _bitsToGet;

                return code;
            }
        }
    }
}
