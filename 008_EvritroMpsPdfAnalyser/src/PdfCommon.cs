using System.Linq;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    /// <summary>
    /// Utility class for Pdf operations
    /// </summary>
    public static class PdfCommon
    {
        public const string PdfSignature = "%PDF-";

        /// <summary>
        /// White spaces in Pdf
        /// </summary>
        public const string Whitespaces = "\t\n\f\r \0";

        /// <summary>
        /// Check if character can be part of a number
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public static bool IsNumberCharacter(int i)
        {
            // Only lowercase 'e' is accepted for exponents. The set is wider than valid numbers,
            // so "+-." passes here and must be rejected by the parser.
            return (i >= '0' && i <= '9') || (i == '.' || i == '+' || i == '-' || i == 'e');
        }

        /// <summary>
        ///  Check is if a character is a white space, this is from spec 3.1.1
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public static bool IsWhitespace(int i)
        {
            // The same six characters as Whitespaces: space, tab, CR, LF, form feed and NUL.
            return i == 32 || i == 9 || i == 13 || i == 10 || i == 12 || i == 0;
        }

        /// <summary>
        /// White space upon bytes
        /// </summary>
        public static readonly byte[] WhitespaceBytes = Encoding.ASCII.GetBytes(Whitespaces);
        /// <summary>
        /// Holds the same characters as WhitespaceBytes, for use with string APIs such as Trim or
        /// IndexOfAny.
        /// </summary>
        public static readonly char[] WhitespaceChars = Whitespaces.ToCharArray();
    }
}
