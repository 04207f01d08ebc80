/*
 * Writes formatted log messages to System.Diagnostics.Trace, prefixed with the source name, and
 * flushes after each message.
 */
using System.Diagnostics;

namespace ElteLix.PrintAgent.Logging {
	/// <summary>
	/// Simple text tracer.
	/// </summary>
	public sealed class TraceLogger : FormattedLogger {

		public TraceLogger(string sourceName) {
			this.SourceName = sourceName;
			this.IncludeVerbose = false;
		}

		public TraceLogger(string sourceName, bool includeVerbose) {
			this.SourceName = sourceName;
			this.IncludeVerbose = includeVerbose;
		}
		
		/// <summary>
		/// Errors and warnings use TraceError and TraceWarning. Info and Verbose both use
		/// WriteLine, because verbose filtering already happened in FormattedLogger.LogVerbose.
		/// </summary>
		protected override void Log(MessageType messageType, string message) {
			if(messageType == MessageType.Error) {
				Trace.TraceError(SourceName + " : " + message);
			} else if(messageType == MessageType.Warning) {
				Trace.TraceWarning(SourceName + " : " + message);
			} else {
				Trace.WriteLine(SourceName + " : " + message);
			}
			Trace.Flush();
		}
	}
}
