/*
 * Adds a Substring variant that clips the requested length at the end of the string.
 */
namespace PrnInstallLibrary
{
    public static class Extensions
    {
        public static string SafeSubstring(this string str, int startIndex, int length)
        {
            // Example: "hello" with start 2 and length 10 gives cutOffLength 3 and returns "llo".
            var cutOffLength = str.Length - startIndex;
            return str.Substring(startIndex, length <= cutOffLength ? length : cutOffLength);
        }
    }
}
