// Stand-in for ElteLix.SecurePullPrint.Core.Logger (maker's library, not in the repository).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>
    /// Central message logging of the secure pull print components. Messages go to the hooks when a host installs
    /// them (the print agent hands them on to its own log); otherwise they are appended to
    /// &lt;SpoolerServiceAppDataFolder&gt;\Logs\&lt;process&gt;.log, falling back to trace output when the file can't be written.
    /// </summary>
    public static class Logger
    {
        private static readonly object LockObj = new object();
        private static readonly string ProcessName = SafeProcessName();

        public static Action<string, object[]> LogAction { get; set; }
        public static Action<string, object[]> LogErrorAction { get; set; }
        public static Action<Exception, string, object[]> LogExceptionAction { get; set; }

        /// <summary>Should LogVerbose messages be written.</summary>
        public static bool IncludeVerbose { get; set; }

        public static void Log(string messageFormat, params object[] args)
        {
            var action = LogAction;
            if (action != null) action(messageFormat, args);
            else Write("INFO", Format(messageFormat, args));
        }

        public static void LogVerbose(string messageFormat, params object[] args)
        {
            if (!IncludeVerbose) return;
            var action = LogAction;
            if (action != null) action(messageFormat, args);
            else Write("VERBOSE", Format(messageFormat, args));
        }

        public static void LogError(string messageFormat, params object[] args)
        {
            var action = LogErrorAction;
            if (action != null) action(messageFormat, args);
            else Write("ERROR", Format(messageFormat, args));
        }

        public static void LogError(Exception exception, string messageFormat = null, params object[] args)
        {
            var action = LogExceptionAction;
            if (action != null) action(exception, messageFormat, args);
            else Write("ERROR", (messageFormat == null ? string.Empty : Format(messageFormat, args) + " ") + exception);
        }

        private static string Format(string messageFormat, object[] args)
        {
            if (args == null || args.Length == 0) return messageFormat;
            try
            {
                return string.Format(messageFormat, args);
            }
            catch (FormatException)
            {
                return messageFormat + " " + string.Join(", ", args.Select(a => a?.ToString() ?? "null"));
            }
        }

        private static void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Environment.CurrentManagedThreadId}] {level} {message}";
            lock (LockObj)
            {
                try
                {
                    var folder = Path.Combine(CoreConfiguration.SpoolerServiceAppDataFolder, "Logs");
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, ProcessName + ".log"), line + Environment.NewLine);
                }
                catch (Exception x) when (x is IOException || x is UnauthorizedAccessException || x is ArgumentException || x is NotSupportedException)
                {
                    Trace.WriteLine(line);
                }
            }
        }

        private static string SafeProcessName()
        {
            try
            {
                return Process.GetCurrentProcess().ProcessName;
            }
            catch (Exception)
            {
                return "SecurePullPrint";
            }
        }
    }
}
