using System;
using System.Diagnostics;
using System.IO;
using static System.Environment;

namespace FendeNor
{
    /// <summary>
    /// Logging switch is read once per process in the static constructor; creating or deleting the
    /// switch file takes effect only after restart.
    /// </summary>
    internal class Logger
    {
        private static bool _enabled;

        private static string _source = "FendeNorDriverUI";

        static Logger()
        {
            try
            {
                // DoNotVerify returns the path even if the folder does not exist, so a missing
                // folder just means the switch is off.
                var path = GetFolderPath(SpecialFolder.CommonApplicationData, SpecialFolderOption.DoNotVerify);
                _enabled = File.Exists(Path.Combine(path, "FendeNorDriver", "logging.enabled"));
            }
            catch (Exception e)
            {
                // If the switch cannot be read, logging stays off and errors go to the event log.
                TryEventLog($"Unable to get log-switch: {e.Message}");
            }
        }

        public static bool Enabled => _enabled;

        /// <summary>
        /// Writes an message to the log, if the logging switch is on.
        /// </summary>
        public static void Log(string message)
        {
            // The "s" format gives a sortable local timestamp such as 2024-01-31T14:05:09, without
            // time zone.
            string userMessage = $"[{_source}] [{DateTime.Now.ToString("s")} Info ] {message}";
            Trace.WriteLineIf(_enabled, userMessage);
        }

        /// <summary>
        /// Writes an Error message to the log.
        /// If Log-switch is off, Error-Message is written to Windows Eventlog.
        /// Otherwise Error-Message is written to trace.
        /// </summary>
        public static void LogError(string message)
        {
            string userMessage = $"[{_source}] [{DateTime.Now.ToString("s")} Error] {message}";

            Trace.WriteLineIf(_enabled, userMessage);

            // If logging file is not enabled, write to WindowsEvent Log, for administrative tracking.
            if (!_enabled)
            {
                // With the switch off, errors are still recorded in the event log, while Info
                // messages are dropped.
                TryEventLog(userMessage);
            }
        }

        /// <summary>
        /// Tries to write the given message to the Window-EventLog.
        /// </summary>
        private static void TryEventLog(string message, EventLogEntryType type = EventLogEntryType.Warning)
        {
            try
            {
                // Writing needs the event source to exist or be creatable; any failure is
                // swallowed so logging never throws.
                EventLog.WriteEntry(_source, message, type);
            }
            catch
            {
                // Nothing
            }
        }
    }
}
