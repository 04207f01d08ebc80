/*
 * Scans the start of a spooled print file for PJL SET USERNAME and SET JOBNAME lines to recover
 * the submitting user, that user's domain and a job name. Settings decide whether scanning happens
 * and may replace each of the three regular expressions; missing or empty values fall back to the
 * built-in defaults. ExtractIfEnabled loads the first buffer of the file into memory, reads it
 * line by line, and stops as soon as both a user and a document name are known. It logs failures
 * through the optional callback instead of throwing them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace ElteLix.PrintScout.Common
{
    public class PjlContentExtractor
    {
        private readonly string _extractFrom;
        private readonly int _bufferSize;
        private readonly IPjlContentExtractorSettings _settings;

        private const string DefaultUserRegex="@PJL\\s+SET\\s+USERNAME\\s*=\\s*\"(\\S+?)\"";
        private const string DefaultJobNameRegex = "@PJL\\s+SET\\s+JOBNAME\\s*=\\s*\"(.+?)\"";
        private const string DefaultOverrideJobNameRegex = "Remote\\s+Downlevel\\s+Document";

        private readonly Action<string> _log;

        /// <summary>
        /// A null path throws at once. Without settings, the registry-backed
        /// PjlContentExtractorSettings is used, and bufferSize defaults to 1 MiB (1024 * 1024
        /// bytes).
        /// </summary>
        public PjlContentExtractor(string extractFrom, Action<string> log, IPjlContentExtractorSettings settings = null, int bufferSize = 1048576)
        {
            _extractFrom = extractFrom ?? throw new ArgumentNullException();
            _settings = settings ?? new PjlContentExtractorSettings();
            _log = log;
            _bufferSize = bufferSize;
        }

        /// <summary>
        /// This method will parse to the user specified in the PJL file.
        /// </summary>
        public void ExtractIfEnabled(string documentName, out string userName, out string domainName, out string newDocumentName)
        {
            // Default
            userName = domainName = newDocumentName = null;

            try
            {
                // if we don't need to get the job info from the job data, return.
                var enabled = _settings.Enabled;
                Log($"[PjlContentExtractor.ExtractIfEnabled] PrinterServerUserFromJobData.Enabled = {enabled}");
                if (!enabled)
                {
                    return;
                }

                var regex = GetMatchUserRegex();
                Regex userMatch = new Regex(regex, RegexOptions.IgnoreCase);
                
                Regex overrideJobNameRegex = new Regex(GetMatchOverrideJobNameRegex(), RegexOptions.IgnoreCase);
                Regex jobNameMatch = new Regex(GetMatchJobNameRegex(), RegexOptions.IgnoreCase);

                // The file name already says what document it is, I don't want to stomp over it, 
                // otherwise the pjl file will override any supplied name, e.g. 'Remote Downlevel Document'
                newDocumentName = overrideJobNameRegex.Match(documentName ?? string.Empty).Success ? null : documentName;

                using (Stream stream = new MemoryStream(LoadPjlFile()))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        while (!reader.EndOfStream)
                        {
                            var line = reader.ReadLine();
                            if (line == null) break;

                            if (userName == null)
                            {
                                Match match = userMatch.Match(line);
                                if (match.Success)
                                {
                                    // The user is uppercased with the invariant culture before
                                    // splitting on '@', so "alice@corp" gives ALICE and CORP. A
                                    // value with no '@', or with two, stays whole in userName, and
                                    // domainName remains null.
                                    userName = match.Groups[1].Value.ToUpper(CultureInfo.InvariantCulture);

                                    var userAndDomain = userName.Split('@');
                                    if (userAndDomain.Length == 2)
                                    {
                                        userName = userAndDomain[0];
                                        domainName = userAndDomain[1];
                                    }

                                    Log($"[PjlContentExtractor.ExtractIfEnabled] Extracted UserName={userName}, DomainName={domainName}");
                                }
                            }

                            if (newDocumentName == null)
                            {
                                Match match = jobNameMatch.Match(line);
                                if (match.Success)
                                {
                                    newDocumentName = match.Groups[1].Value;
                                    Log($"[PjlContentExtractor.ExtractIfEnabled] Extracted JobName={newDocumentName}");
                                }
                            }

                            // Returning here skips the rest of the buffer. Reaching the end
                            // without both values only logs a message.
                            if (userName != null && newDocumentName != null)
                                return;
                        }

                        Log($"[PjlContentExtractor.ExtractIfEnabled] Failed to extract username or job name after examine the first {_bufferSize} bytes of the print file");
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure, including a configured regex that does not parse or a file that
                // cannot be opened, is logged. The out parameters keep whatever they held at that
                // point.
                Log($"[PjlContentExtractor.ExtractIfEnabled] Failed to extract username or job name, exception was {exception.Message}");
            }
        }

        private byte[] LoadPjlFile()
        {
            using (var fileStream = new FileStream(_extractFrom, FileMode.Open, FileAccess.Read))
            {
                // The array is always _bufferSize bytes long. For a shorter file the tail stays
                // zero; for a longer file, PJL lines beyond the first buffer are never seen.
                var data = new byte[_bufferSize];
                fileStream.Read(data, 0, _bufferSize);
                return data;
            }
        }

        /// <summary>
        /// A null or empty setting selects the default pattern; the job-name and override getters
        /// below follow the same rule.
        /// </summary>
        private string GetMatchUserRegex()
        {
            var regex = _settings.MatchUserRegex;
            if (string.IsNullOrEmpty(regex))
            {
                regex = DefaultUserRegex;
            }

            Log($"[PjlContentExtractor.GetMatchUserRegex] Extracting UserName using regex {regex}");
            return regex;
        }
        
        private string GetMatchJobNameRegex()
        {
            var regex = _settings.MatchJobNameRegex;
            if (string.IsNullOrEmpty(regex))
            {
                regex = DefaultJobNameRegex;
            }

            Log($"[PjlContentExtractor.GetMatchJobNameRegex] Extracting JobName using regex {regex}");
            return regex;
        }

        private string GetMatchOverrideJobNameRegex()
        {
            var overrideRegex = _settings.MatchOverrideJobNameRegex;
            if (string.IsNullOrEmpty(overrideRegex))
            {
                overrideRegex = DefaultOverrideJobNameRegex;
            }

            Log($"[PjlContentExtractor.GetMatchOverrideJobNameRegex] Overriding job names using regex: {overrideRegex}");
            return overrideRegex;
        }

        private void Log(string message)
        {
            // With a null log callback, messages are dropped.
            _log?.Invoke(message);
        }
    }
}
