using System.Text;

namespace Evritro.CoreLibrary.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Converts a PDD keyword to the IPP keyword format.
        /// </summary>
        /// <param name="keyword">The PDD keyword to convert to IPP keyword format.</param>
        /// <returns>A string that represents the given <paramref name="keyword"/> in the IPP keyword format</returns>
        public static string PddToIppKeyword(this string keyword)
        {
            var kebabCaseString = keyword.ToKebabCase();
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(kebabCaseString[0]);
            for (var i = 1; i < kebabCaseString.Length; i++)
            {
                // A hyphen goes before the first digit of each digit run, so digits that follow
                // each other stay together: "a4" becomes "a-4", and "a12" becomes "a-12".
                if (char.IsDigit(kebabCaseString[i]) && !char.IsDigit(kebabCaseString[i - 1]))
                {
                    stringBuilder.Append('-');
                    stringBuilder.Append(kebabCaseString[i]);
                }
                else
                {
                    stringBuilder.Append(kebabCaseString[i]);
                }
            }
            return stringBuilder.ToString();
        }
    }
}
