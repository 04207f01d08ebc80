using System.Collections.Generic;
using System.Text;

namespace Evritro.Mps.PdfAnalyser.PdfGraphics
{
    /// <summary>
    /// A content stream operator with the number of operands it takes.
    /// </summary>
    /// <remarks>
    /// PDF Specs Annex A, Operator Summary. The colour operators SC, SCN, sc and scn take a number of
    /// operands that depends on the colour space, so their count is 0 and the analyser pops them itself.
    /// </remarks>
    public class OpCodeToken : ICmdToken
    {
        private static readonly Dictionary<string, OpCodeToken> KnownOperators = new Dictionary<string, OpCodeToken>();

        public static readonly OpCodeToken InlineImageData = Register("ID", 0);
        public static readonly OpCodeToken EndInlineImage = Register("EI", 0);

        static OpCodeToken()
        {
            foreach (var code in new[]
                     {
                         "b", "B", "b*", "B*", "BI", "BT", "BX", "EMC", "ET", "EX", "f", "F", "f*", "h", "n", "q", "Q",
                         "s", "S", "SC", "sc", "SCN", "scn", "T*", "W", "W*",
                     })
                Register(code, 0);

            foreach (var code in new[]
                     {
                         "BMC", "CS", "cs", "Do", "G", "g", "gs", "i", "j", "J", "M", "MP", "ri", "sh", "Tc", "Tj", "TJ",
                         "TL", "Tr", "Ts", "Tw", "Tz", "w", "'",
                     })
                Register(code, 1);

            foreach (var code in new[] { "BDC", "d", "d0", "DP", "l", "m", "Td", "TD", "Tf" })
                Register(code, 2);

            foreach (var code in new[] { "RG", "rg", "\"" })
                Register(code, 3);

            foreach (var code in new[] { "K", "k", "re", "v", "y" })
                Register(code, 4);

            foreach (var code in new[] { "c", "cm", "d1", "Tm" })
                Register(code, 6);
        }

        private OpCodeToken(string code, int parameters)
        {
            Code = code;
            Parameters = parameters;
        }

        public CmdTokenType Type => CmdTokenType.Opcode;

        public string Code { get; }

        /// <summary>
        /// Number of operands the operator takes from the argument stack.
        /// </summary>
        public int Parameters { get; }

        /// <summary>
        /// Returns the shared token of a known operator, or a token without operands for an unknown one.
        /// </summary>
        public static ICmdToken Create(List<byte> bytes)
        {
            var code = Encoding.ASCII.GetString(bytes.ToArray());
            return KnownOperators.TryGetValue(code, out var token) ? token : new OpCodeToken(code, 0);
        }

        public override string ToString() => Code;

        private static OpCodeToken Register(string code, int parameters)
        {
            var token = new OpCodeToken(code, parameters);
            KnownOperators[code] = token;
            return token;
        }
    }
}
