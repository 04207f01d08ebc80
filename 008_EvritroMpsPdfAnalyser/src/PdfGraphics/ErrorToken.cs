namespace Evritro.Mps.PdfAnalyser.PdfGraphics
{
    /// <summary>
    /// Stands for a token that could not be read, or an operand that is missing.
    /// </summary>
    public class ErrorToken : ICmdToken
    {
        public static readonly ErrorToken Instance = new ErrorToken();

        private ErrorToken()
        {
        }

        public CmdTokenType Type => CmdTokenType.Error;
    }
}
