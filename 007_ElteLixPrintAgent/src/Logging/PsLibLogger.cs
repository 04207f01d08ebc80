/*
 * Exposes the static Logger through the ILogger interface, so code that takes an ILogger instance
 * can log to every registered logger. Each member forwards straight to the matching Logger member,
 * including IncludeVerbose and SourceName.
 */
using System;

namespace ElteLix.PrintAgent.Logging {
	class PsLibLogger : ILogger {
		/// <summary>
		/// A single shared instance is enough because the object holds no state of its own.
		/// </summary>
		public static readonly ILogger Instance = new PsLibLogger();

		public bool IncludeVerbose {
			get { return Logger.IncludeVerbose; }

			// This passes through Logger's setter, which applies the value to every registered
			// logger.
			set { Logger.IncludeVerbose = value; }
		}

		public string SourceName {
			get { return Logger.SourceName; }
		}

		public void Log(string messageFormat, params object[] args) {
			Logger.Log(messageFormat, args);
		}

		public void LogWarning(string messageFormat, params object[] args) {
			Logger.LogWarning(messageFormat, args);
		}

		public void LogError(string messageFormat, params object[] args) {
			Logger.LogError(messageFormat, args);
		}

		public void LogError(Exception exception, string messageFormat, params object[] args) {
			Logger.LogError(exception, messageFormat, args);
		}

		public void LogVerbose(string messageFormat, params object[] args) {
			Logger.LogVerbose(messageFormat, args);
		}
	}
}
