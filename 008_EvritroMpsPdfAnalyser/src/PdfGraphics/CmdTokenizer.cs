/*
 * Splits a PDF content stream into tokens, one per call: strings, names, numbers and operators,
 * with each array or dictionary returned as a single token holding its nested items. Each opening
 * bracket pushes a container on _containerStack, every token read while a container is open is
 * added to the top one instead of being returned, and the closing bracket pops it back into one
 * token. After the inline image data operator, the raw image bytes are read at once and queued in
 * _tokensReadyToYield, which the next call drains first. The input must be seekable, since several
 * readers step back one byte.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Evritro.Mps.PdfAnalyser.PdfGraphics
{
    public class CmdTokenizer
    {
        private readonly Stream _stream;
        /// <summary>
        /// Scratch buffer reused for every name, number and operator; each token gets its own copy
        /// through ToArray.
        /// </summary>
        private readonly List<byte> _buffer = new List<byte>(32);
        private readonly Stack<TokensContainer> _containerStack = new Stack<TokensContainer>();
        private readonly Queue<ICmdToken> _tokensReadyToYield = new Queue<ICmdToken>();

        public CmdTokenizer(Stream stream)
        {
            _stream = stream;
        }

        public ICmdToken ReadNextToken()
        {
            // Queued inline image tokens are returned before any further bytes are read.
            if (_tokensReadyToYield.Count > 0) return _tokensReadyToYield.Dequeue();

            while (true)
            {
                var readByte = _stream.ReadByte();
                if (readByte == -1)
                {
                    // The end of input inside an open array or dictionary is an error; otherwise
                    // null marks the end of tokens.
                    if (_containerStack.Count > 0) throw new InvalidOperationException("CmdTokenizer.ReadNextToken - Unbalanced stack.");
                    return null;
                }

                switch (readByte)
                {
                    case '(':
                        {
                            var stringToken = new StringToken(PdfStringObject.ReadStringParenthesesDelimited(_stream));
                            if (YieldToken(stringToken)) return stringToken;
                            break;
                        }
                    // Comments run to the end of the line and produce no token.
                    case '%':
                        while (true)
                        {
                            var b = _stream.ReadByte();
                            if (b == -1 || b == '\n' || b == '\r') break;
                        }
                        break;
                    case '[':
                        _containerStack.Push(new TokensContainer(CmdTokenType.Array));
                        continue;
                    case ']':
                        {
                            var token = HarvestContainer(CmdTokenType.Array);
                            if (YieldToken(token)) return token;
                            break;
                        }
                    case '<':
                        // Two '<' open a dictionary; a single one starts a hexadecimal string.
                        if (_stream.PeekNextTokenByte() == '<')
                        {
                            _stream.ReadByte();
                            _containerStack.Push(new TokensContainer(CmdTokenType.Dictionary));
                        }
                        else
                        {
                            var stringToken = new StringToken(PdfStringObject.ReadStringAngleBracketsDelimited(_stream));
                            if (YieldToken(stringToken)) return stringToken;
                        }
                        break;
                    case '>':
                        // A '>' outside a string must be the first half of the '>>' that closes a
                        // dictionary.
                        if (_stream.ReadByte() != '>') throw new InvalidOperationException("CmdTokenizer.ReadNextToken - Unexpected dictionary end character.");

                        {
                            var token = HarvestContainer(CmdTokenType.Dictionary);
                            if (YieldToken(token)) return token;
                        }
                        break;

                    case '/':
                        {
                            // Passing '/' as the first byte keeps the slash in the name bytes.
                            ReadToBoundary(_stream, _buffer, '/');
                            var token = new NameToken(_buffer.ToArray());
                            if (YieldToken(token)) return token;
                            break;
                        }
                    default:
                        {
                            if (PdfCommon.IsNumberCharacter(readByte))
                            {
                                ReadNumber(_stream, _buffer, readByte);
                                var token = new NumberToken(_buffer.ToArray());
                                if (YieldToken(token)) return token;
                            }
                            else if (!PdfCommon.IsWhitespace(readByte))
                            {
                                ReadToBoundary(_stream, _buffer, readByte);
                                var token = TokenFromBytes(_buffer);
                                if (YieldToken(token))
                                {
                                    // Only a top-level operator triggers reading the image data,
                                    // so the data is queued behind the operator being returned.
                                    if (token == OpCodeToken.InlineImageData) ReadInlineImageData(_stream);
                                    return token;
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Whitespace after a token is consumed, while a delimiter byte is pushed back so the next
        /// ReadNextToken call sees it.
        /// </summary>
        private static void ReadToBoundary(Stream stream, List<byte> buffer, int firstCharRead)
        {
            buffer.Clear();
            if (firstCharRead != -1) buffer.Add((byte)firstCharRead);

            while (true)
            {
                var readByte = stream.ReadByte();

                if (readByte == -1 || PdfCommon.IsWhitespace(readByte))
                {
                    return;
                }

                switch (readByte)
                {
                    case '(':
                    case '/':
                    case '<':
                    case '>':
                    case '[':
                    case ']':
                        stream.Seek(-1, SeekOrigin.Current);
                        return;

                    default:
                        buffer.Add((byte)readByte);
                        break;
                }
            }
        }

        private static void ReadNumber(Stream stream, List<byte> buffer, int firstCharRead)
        {
            buffer.Clear();
            if (firstCharRead != -1) buffer.Add((byte)firstCharRead);

            while (true)
            {
                var readByte = stream.ReadByte();
                if (readByte == -1) break;
                if (!PdfCommon.IsNumberCharacter(readByte))
                {
                    // The first non-number byte is pushed back so it starts the next token.
                    stream.Seek(-1, SeekOrigin.Current);
                    break;
                }

                buffer.Add((byte)readByte);
            }
        }

        /// <summary>
        /// Collects bytes until whitespace or '&gt;' is followed by 'EI'. That delimiter is not
        /// kept, and 'EI' is left in the stream to be read as the next operator. If the input ends
        /// first, the collected data and an end-of-image operator token are both queued.
        /// </summary>
        private void ReadInlineImageData(Stream stream)
        {
            var list = new List<byte>();
            for (var rb = stream.ReadByte(); rb != -1; rb = stream.ReadByte())
            {
                if ((rb == '>' || PdfCommon.IsWhitespace(rb)) && PeekEndOfInlineImageData(stream))
                {
                    _tokensReadyToYield.Enqueue(new InlineImageDataToken(list));
                    return;
                }
                list.Add((byte)rb);
            }

            _tokensReadyToYield.Enqueue(new InlineImageDataToken(list));
            _tokensReadyToYield.Enqueue(OpCodeToken.EndInlineImage);
            return;
        }

        private static bool PeekEndOfInlineImageData(Stream stream)
        {
            // Looks ahead without consuming anything: the position is restored whether or not 'EI'
            // is found.
            var pos = stream.Position;
            var success = stream.ReadNextTokenByte() == 'E' && stream.ReadByte() == 'I';
            stream.Seek(pos, SeekOrigin.Begin);
            return success;
        }

        private static ICmdToken TokenFromBytes(List<byte> bytes)
        {
            // Four or more bytes are never taken as an operator and become ErrorToken.Instance.
            if (bytes.Count >= 4) return ErrorToken.Instance;
            return OpCodeToken.Create(bytes);
        }

        private bool YieldToken(ICmdToken token)
        {
            // A null token is neither returned nor stored.
            if (token == null) return false;

            if (_containerStack.Count > 0)
            {
                _containerStack.Peek().Tokens.Add(token);
                return false;
            }

            return true;
        }

        private ICmdToken HarvestContainer(CmdTokenType forType)
        {
            if (_containerStack.Count == 0) throw new InvalidOperationException("CmdTokenizer.HarvestContainer - Stack underflow.");

            TokensContainer container = _containerStack.Pop();
            // A closing bracket must match the innermost opening one, so '[ << ]' throws here.
            if (container.Type != forType) throw new InvalidOperationException("CmdTokenizer.HarvestContainer - Mismatch nested stack.");

            if (forType == CmdTokenType.Array) return new ArrayToken(container.Tokens);
            if (forType == CmdTokenType.Dictionary) return new DictionaryToken(container.Tokens);

            throw new InvalidOperationException("Invalid type.");
        }

        /// <summary>
        /// Although Peek returns a copy of the struct, Tokens is a reference, so adding to it
        /// reaches the list of the container kept on the stack.
        /// </summary>
        private struct TokensContainer
        {
            public readonly CmdTokenType Type;
            public readonly List<ICmdToken> Tokens;
            public TokensContainer(CmdTokenType type)
            {
                Type = type;
                Tokens = new List<ICmdToken>();
            }
        }
    }
}
