namespace ElteLix.PrintAgent
{
    using ElteLix.PrintAgent.Logging;

    /// <summary>
    /// Short logging calls of the agent; every message goes to the central <see cref="Logger"/>.
    /// </summary>
    public static class Log
    {
        public static void Info(string messageFormat, params object[] args) => Logger.Log(messageFormat, args);

        /// <summary>Logs a value, e.g. an exception, as its text.</summary>
        public static void Info(object value) => Logger.Log("{0}", value);

        public static void Warning(string messageFormat, params object[] args) => Logger.LogWarning(messageFormat, args);

        public static void Verbose(string messageFormat, params object[] args) => Logger.LogVerbose(messageFormat, args);
    }
}
