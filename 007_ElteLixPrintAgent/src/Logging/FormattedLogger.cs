using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using ElteLix.PsLib;

namespace ElteLix.PrintAgent.Logging {
	public abstract class FormattedLogger : ILogger {
		public enum MessageType {
			Error   = 0,
			Warning = 1,
			Info    = 2,
			Verbose = 3,
		}
		/// <summary>
		/// Format message for logging, log and ignore any errors.
		/// </summary>
		string FormatMessage(MessageType messageType, string messageFormat, params object[] args) {
			try {
				string datetime = DateTime.Now.ToString(new DateTimeFormatInfo() { DateSeparator = "-", TimeSeparator = ":" });
				return string
					.Format("{0}  {1}  {2}" + Environment.NewLine, datetime, messageType, string.Format(messageFormat, args));
			}
			catch (Exception fe)
			{
				Trace.TraceError(fe.ToLoggableString());
			}
			return null;
		}

		public void LogError(string messageFormat, params object[] args) {
			Log(MessageType.Error, FormatMessage(MessageType.Error, messageFormat, args));
		}

		/// <summary>
		/// Logs one entry per exception in the InnerException chain, then a summary of all messages
		/// when there is more than one and a format was given.
		/// </summary>
		public void LogError(Exception exception, string messageFormat, params object[] args) {

			string msg = null;

			// With no format, the message starts with the first inner exception of an
			// AggregateException.
			if (messageFormat == null) {
				Exception exc = exception;
				if(exception is AggregateException) {
					exc = ((AggregateException)exception).InnerExceptions[0];
				}
				msg = exc.Message;
			}

			Exception ex = exception;
			do {
				msg = msg == null ? ex.Message : String.Concat(msg, Environment.NewLine, ex.Message);
				try {
					// The current exception is appended to args and formatted by the trailing
					// placeholder added to the message.
					Log(MessageType.Error, FormatMessage(MessageType.Error, messageFormat + Environment.NewLine + "{" + args.Length + "}", args.Append(ex).ToArray()));
				} catch {
					//FormatMessage can fail if there are format specifiers in the message.
					//fail silently
				}
				ex = ex.InnerException;
			} while (ex != null);
			//end of cause chain for multiple exceptions, log a summary of all causes
			if (exception.InnerException != null && messageFormat != null) {
				Log(MessageType.Error, FormatMessage(MessageType.Error, "Summary of multiple causes" + Contract.kBrLineTab + "{0}", msg));
			}
		}

		public void LogWarning(string messageFormat, params object[] args) {
			Log(MessageType.Warning, FormatMessage(MessageType.Warning, messageFormat, args));
		}

		public void Log(string messageFormat, params object[] args) {
			Log(MessageType.Info, FormatMessage(MessageType.Info, messageFormat, args));
		}

		public void LogVerbose(string messageFormat, params object[] args) {
			if(IncludeVerbose) {
				Log(MessageType.Verbose, FormatMessage(MessageType.Verbose, messageFormat, args));
			}
		}

		public bool IncludeVerbose {
			get; set;
		}

		public string SourceName {
			get; protected set;
		}

		/// Implement this to do the actual logging, no additional format/categories are added
		protected abstract void Log(MessageType messageType, string message);
	}
}
