// Stand-in for ElteLix.Library's Log: formats each report and writes it to System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using System.Globalization;

namespace ElteLix.Library
{
    public static class Log
    {
        /// <summary>Debug reports with a level above this are dropped (10 is the most verbose the callers use).</summary>
        public static int DebugLevel { get; set; } = 10;

        public static void ReportDebug(int level, string format, params object[] args)
        {
            if (level <= DebugLevel)
                Write("DEBUG", format, args);
        }

        public static void ReportInfo(string format, params object[] args) => Write("INFO", format, args);

        public static void ReportWarning(string format, params object[] args) => Write("WARN", format, args);

        public static void ReportError(string format, params object[] args) => Write("ERROR", format, args);

        public static void ReportException(Exception exception) => Write("ERROR", "{0}", new object[] { exception });

        private static void Write(string level, string format, object[] args)
        {
            // A message passed without arguments is written as it is, so braces in it are kept.
            string message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:u} {1} {2}", DateTime.Now, level, message));
        }
    }
}
