/*
 * Sends messages to the two delegates given to RedirectLogs. While a delegate is unset or null,
 * its messages are silently dropped.
 */
using System;

namespace Evritro.Mps.PdfAnalyser
{
    public static class Logger
    {
        private static Action<string> _logAction;
        private static Action<string> _logErrorAction;

        /// <summary>
        /// The delegates are static and shared by the whole process, and each call replaces both of
        /// them.
        /// </summary>
        public static void RedirectLogs(Action<string> logAction,Action<string> logErrorAction)
        {
            _logAction = logAction;
            _logErrorAction = logErrorAction;
        }

        public static void Log(string message)
        {
            _logAction?.Invoke(message);
        }

        public static void LogError(string message)
        {
            _logErrorAction?.Invoke(message);
        }
    }
}
