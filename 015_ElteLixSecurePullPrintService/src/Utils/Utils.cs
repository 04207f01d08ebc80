using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace ElteLix.SecurePullPrint.Service.Utils
{
    public static class Utils
    {
        /// <summary>Longest printer name the spooler takes.</summary>
        private const int MaxQueueNameLength = 220;

        /// <summary>
        /// A name the spooler accepts: backslashes, commas and control characters become spaces, runs of white
        /// space one space, and the result is trimmed to the spooler's length.
        /// </summary>
        public static string SanitizeQueueName(string queueName)
        {
            var cleaned = new string((queueName ?? string.Empty).Select(c => c == '\\' || c == ',' || char.IsControl(c) ? ' ' : c).ToArray());
            cleaned = Regex.Replace(cleaned, @"\s+", " ").Trim();
            return cleaned.Length > MaxQueueNameLength ? cleaned.Substring(0, MaxQueueNameLength).TrimEnd() : cleaned;
        }

        /// <summary>
        /// The name itself when free; else the name with the first block of the hint ("Name (1a2b3c4d)"), so a
        /// given queue always asks for the same second name; else that name numbered.
        /// </summary>
        public static string GenerateUniqueQueueName(string queueName, Guid hints, Func<string, bool> queueExists)
        {
            if (!queueExists(queueName))
            {
                return queueName;
            }

            var hinted = $"{queueName} ({hints.ToString("N").Substring(0, 8)})";
            var candidate = hinted;
            for (var i = 2; queueExists(candidate); i++)
            {
                candidate = $"{hinted} {i}";
            }
            return candidate;
        }
    }
}
