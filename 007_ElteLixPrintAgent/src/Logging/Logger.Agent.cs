using System;

namespace ElteLix.PrintAgent.Logging {
	/// <summary>
	/// The short names the agent's classes log with; they hand on to the central methods.
	/// </summary>
	public static partial class Logger {
		/// <summary>
		/// The logger that hands every message on to the central logging, for libraries that take an <see cref="ILogger"/>.
		/// </summary>
		public static ILogger Instance => PsLibLogger.Instance;

		/// <summary>
		/// Name of the component that is logging at the moment; a caller sets it and puts the old name back.
		/// </summary>
		public static string AgencyName { get; set; }

		/// <summary>
		/// Whether extra diagnostic detail is worth gathering: it is logged as verbose, so only when verbose logging is on.
		/// </summary>
		public static bool Diagnostics => IncludeVerbose;

		/// <summary>
		/// Whether timings are taken from the local clock (with milliseconds) instead of the device's time.
		/// </summary>
		public static bool Stopwatch { get; set; }

		public static void LogInfo(string messageFormat, params object[] args) => Log(messageFormat, args);

		public static void LogDebug(string messageFormat, params object[] args) => LogVerbose(messageFormat, args);

		public static void Debug(string messageFormat, params object[] args) => LogVerbose(messageFormat, args);

		public static void Warning(string messageFormat, params object[] args) => LogWarning(messageFormat, args);

		public static void Error(string messageFormat, params object[] args) => LogError(messageFormat, args);

		public static void Error(Exception exception) => LogError(exception, null);

		public static void Error(Exception exception, string messageFormat, params object[] args) => LogError(exception, messageFormat, args);
	}
}
