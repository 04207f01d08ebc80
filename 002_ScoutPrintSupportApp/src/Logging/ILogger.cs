/*
 * Defines a logging contract with error, normal and verbose levels, each taking a format string
 * and arguments, and errors can also carry an exception.
 */
using System;

namespace ScoutPrintSupportApp.Logging
{
    public interface ILogger
    {
        void LogError(
            string messageFormat,
            params object[] args);

        void LogError(
            Exception exception,
            string messageFormat,
            params object[] args);

        void Log(
            string messageFormat,
            params object[] args);

        void LogVerbose(
            string messageFormat,
            params object[] args);

        /// <summary>
        /// Whether verbose messages are included is a settable switch on the logger.
        /// </summary>
        bool IncludeVerbose { get; set; }

        string SourceName { get; }
    }
}
