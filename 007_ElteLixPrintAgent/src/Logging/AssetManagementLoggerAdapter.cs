/*
 * Forwards every call of the asset-management library's ILogger to the static Logger, so library
 * messages reach each logger registered there. IncludeVerbose and SourceName read and write
 * Logger's own values.
 */
using ElteLix.AssetManagement.Library.Logging;

namespace ElteLix.PrintAgent.Logging {
	/// <summary>
	/// Adapter for AssetManagement ILogger
	/// </summary>
	sealed class AssetManagementLoggerAdapter : ElteLix.AssetManagement.Library.Logging.ILogger {
		public void LogVerbose(string messageFormat, params object[] args) {
			Logger.LogVerbose(messageFormat, args);
		}

		public void Log(string messageFormat, params object[] args) {
			Logger.Log(messageFormat, args);
		}

		public void LogError(System.Exception exception, string messageFormat, params object[] args) {
			Logger.LogError(exception, messageFormat, args);
		}

		public void LogError(string messageFormat, params object[] args) {
			Logger.LogError(messageFormat, args);
		}

		/// <summary>
		/// Setting this goes through Logger.IncludeVerbose, which pushes the value to every
		/// registered logger, not just to this adapter.
		/// </summary>
		public bool IncludeVerbose {
			get => Logger.IncludeVerbose;
			set => Logger.IncludeVerbose = value;
		}

		public string SourceName => Logger.SourceName;
	}
}
