namespace Evritro.Mps.PdfAnalyser.PdfGraphics
{
    public class StringToken : ICmdToken
    {
        private readonly LazyString _string;

        public StringToken(byte[] bytes)
        {
            _string = bytes;
        }

        public CmdTokenType Type => CmdTokenType.String;

        /// <summary>
        /// The string's raw bytes as text; font encodings are not applied.
        /// </summary>
        public string String => _string;

        public override string ToString() => String;
    }
}
