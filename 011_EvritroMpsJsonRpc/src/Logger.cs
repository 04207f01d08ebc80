namespace Evritro.Mps.JsonRpc
{
    using System.Diagnostics;

    /// <summary>
    /// The library's log, written to the trace listeners.
    /// </summary>
    static class Logger
    {
        public static void Info(string format, params object[] args)
        {
            Trace.TraceInformation(Format(format, args));
        }

        public static void Warning(string format, params object[] args)
        {
            Trace.TraceWarning(Format(format, args));
        }

        public static void Error(string format, params object[] args)
        {
            Trace.TraceError(Format(format, args));
        }

        // Messages without arguments are already formatted and may hold braces (e.g. client JSON).
        static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
