/*
 * Base for loggers that turns each call into one line: a bracketed header followed by the message,
 * handed with its type to the abstract Log that subclasses implement. An error call can produce
 * two lines, one for the message and one for the exception text from ExceptionFormatter. Verbose
 * calls are dropped unless IncludeVerbose is set.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Globalization;
using System.Threading;

namespace ScoutPrintSupportApp.Logging
{
    /// <summary>
    /// Base for all logger classes that implement the ILogger interface.
    /// </summary>
    public abstract class FormattedLogger : ILogger
    {
        protected enum MessageType { Error, Info, Verbose }

        /// <summary>
        /// The header holds local time to milliseconds, then the process, app domain and thread ids
        /// in hex padded to three digits, the lowercased first letter of the type and SourceName;
        /// thread 26 shows as T01A, and Error as e.
        /// </summary>
        private string FormatMessage(FormattedLogger.MessageType messageType, string messageFormat, params object[] args)
        {
            const string loggerInternalError = "[FormattedLogger.FormatMessage] Format error on '{0}': {1}";
            var culture = CultureInfo.InvariantCulture;

            var builder = new StringBuilder(256);
            builder.AppendFormat(culture,
                "[{0} P{1:X3} D{2:X3} T{3:X3} {4} {5}] ",
                DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff", culture),
                Process.GetCurrentProcess().Id,
                AppDomain.CurrentDomain.Id,
                Thread.CurrentThread.ManagedThreadId,
                char.ToLower(messageType.ToString()[0], culture),
                this.SourceName);

            // Without arguments the text is appended as is, so braces in a plain message or in
            // exception text cannot raise a FormatException.
            if (args.Length > 0)
            {
                try
                {
                    builder.AppendFormat(culture, messageFormat, args);
                }
                catch (FormatException ex)
                {
                    // A bad format string is reported as a separate error line naming the pattern
                    // and the failure, and whatever was built so far is still returned.
                    this.LogError(loggerInternalError, messageFormat, ex.Message);
                }
            }
            else
            {
                builder.Append(messageFormat);
            }

            return builder.ToString();
        }

        public void LogError(string messageFormat, params object[] args)
        {
            LogError(null, messageFormat, args);
        }

        public void LogError(Exception exception, string messageFormat, params object[] args)
        {
            FormattedLogger.MessageType messageType = FormattedLogger.MessageType.Error;

            // A null or empty format skips the message line, so Logger.LogError can pass an
            // exception alone.
            if (!string.IsNullOrEmpty(messageFormat))
            {
                Log(messageType, FormatMessage(messageType, messageFormat, args));
            }

            if (exception != null)
            {
                var formatter = new ExceptionFormatter();

                Log(messageType, FormatMessage(messageType, formatter.FormatExceptionNoThrow(exception)));
            }
        }

        public void Log(string messageFormat, params object[] args)
        {
            FormattedLogger.MessageType messageType = FormattedLogger.MessageType.Info;
            Log(messageType, FormatMessage(messageType, messageFormat, args));
        }

        public void LogVerbose(string messageFormat, params object[] args)
        {
            if (IncludeVerbose)
            {
                FormattedLogger.MessageType messageType = FormattedLogger.MessageType.Verbose;
                Log(messageType, FormatMessage(messageType, messageFormat, args));
            }
        }

        protected abstract void Log(FormattedLogger.MessageType messageType, string message);

        public bool IncludeVerbose { get; set; }

        public string SourceName { get; protected set; } = "noname";
    }
}
