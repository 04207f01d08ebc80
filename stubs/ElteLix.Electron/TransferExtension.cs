// Stand-in for ElteLix.Electron.Transfer's TransferExtension: names and argument encoding shared by the agent and the user's client app.
using System.Text;

namespace ElteLix.Electron.Transfer
{
    public static class TransferExtension
    {
        /// <summary>Element of a notification that says how long the agent waits for the user's answer (milliseconds).</summary>
        public const string purgeTimeoutMillisecondsElement = "PurgeTimeoutMilliseconds";

        /// <summary>
        /// Escapes a value for use between double quotes on a Windows command line: a quote becomes \" and the backslashes
        /// in front of a quote or at the end are doubled. Null gives an empty string.
        /// </summary>
        public static string EncodeParameterArgument(string original)
        {
            if (string.IsNullOrEmpty(original))
                return string.Empty;
            var encoded = new StringBuilder();
            int backslashes = 0;
            foreach (char c in original)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                    encoded.Append('\\', backslashes * 2 + 1);
                else
                    encoded.Append('\\', backslashes);
                backslashes = 0;
                encoded.Append(c);
            }
            encoded.Append('\\', backslashes * 2);
            return encoded.ToString();
        }
    }
}
