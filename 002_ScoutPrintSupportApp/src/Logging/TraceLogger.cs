/*
 * Writes each formatted line to the Trace listeners and ignores the message type. The one-argument
 * constructor leaves IncludeVerbose false.
 */
using System.Diagnostics;

namespace ScoutPrintSupportApp.Logging
{
    public sealed class TraceLogger : FormattedLogger
    {
        public TraceLogger(string sourceName)
        {
            SourceName = sourceName;
        }

        /// <summary>
        /// Enabling verbose logging when debugging
        /// </summary>
        [Conditional("DEBUG")]
        private void TurnOnVerboseWhenDebugging()
        {
            IncludeVerbose = true;
        }

        public TraceLogger(string sourceName, bool includeVerbose)
        {
            SourceName = sourceName;
            IncludeVerbose = includeVerbose;
        }

        /// <summary>
        /// The type is not needed here because FormattedLogger already put its letter in the
        /// header.
        /// </summary>
        protected override void Log(FormattedLogger.MessageType messageType, string message)
        {
            Trace.WriteLine(message);
        }
    }
}
