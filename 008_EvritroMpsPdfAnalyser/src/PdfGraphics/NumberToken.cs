using System.Collections.Generic;
using System.Text;

namespace Evritro.Mps.PdfAnalyser.PdfGraphics
{
    public class NumberToken : ICmdToken
    {
        private readonly byte[] _bytes;

        public NumberToken(byte[] bytes)
        {
            _bytes = bytes;
        }

        public CmdTokenType Type => CmdTokenType.Number;

        /// <summary>
        /// The value as float; 0 when the token is no valid number.
        /// </summary>
        public float AsFloat()
        {
            return Utilities.TryParseNumber(new List<byte>(_bytes), out var value) ? value : 0;
        }

        /// <summary>
        /// The value truncated to an integer.
        /// </summary>
        public int AsInteger()
        {
            return (int)AsFloat();
        }

        public override string ToString() => Encoding.ASCII.GetString(_bytes);
    }
}
