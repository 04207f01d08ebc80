using System;

namespace ElteLix.PrintAgent.Logging
{
    /// <summary>
    /// Defines a standard .NET-Compliant logger
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="args">The arguments.</param>
        void LogError(string messageFormat, params object[] args);

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="args">The arguments.</param>
        void LogError(Exception exception, string messageFormat, params object[] args);

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="args">The arguments.</param>
        void LogWarning(string messageFormat, params object[] args);

        /// <summary>
        /// Logs an information message
        /// </summary>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="args">The arguments.</param>
        void Log(string messageFormat, params object[] args);

        /// <summary>
        /// Logs a verbose message (if verbosity is enabled).
        /// </summary>
        /// <param name="messageFormat">The message format.</param>
        /// <param name="args">The arguments.</param>
        void LogVerbose(string messageFormat, params object[] args);

        /// <summary>
        /// Gets or sets a value indicating whether [include verbose].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [include verbose]; otherwise, <c>false</c>.
        /// </value>
        bool IncludeVerbose { get; set; }

        /// <summary>
        /// Gets the name of the source.
        /// </summary>
        /// <value>
        /// The name of the source.
        /// </value>
        string SourceName { get; }
    }
}
