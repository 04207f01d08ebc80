using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ElteLix.PsLib;

namespace ElteLix.PrintAgent.Logging {
	/// <summary>
	/// Central message logging.
	/// </summary>
	public static partial class Logger {
		static bool includeVerbose;
		static string sourceName;
		static List<ILogger> loggers = new List<ILogger> { 
			new TraceLogger("noname")
		};
		static object lockObj = new object();

		static void ThrowOnReinitialization() {
			throw new InvalidOperationException("Loggers cannot be reinitialized after other threads have already logged messages. This indicates a race condition, logging all requested messages in in-order is not guaranteed.");
		}

		/// <summary>
		/// Initialize and set a default logger which writes log messages to *.log files in given log folder.
		/// </summary>
		public static void InitializeDefaultLogging(ILogger logger) {
			lock (lockObj) {
				if (loggers.Any(x => x != null && x.GetType() != typeof(TraceLogger)))
					ThrowOnReinitialization();
				loggers.Add(logger);
			}
		}

		/// <summary>
		/// Initialize and set a default logger which writes log messages to *.log files in given log folder.
		/// </summary>
		public static void InitializeDefaultLogging(string sourceName, string logFolderPath) {
			Contract.Assert(logFolderPath != null);
			Logger.SourceName = sourceName;
			InitializeDefaultLogging(new FileLogger(sourceName, logFolderPath, includeVerbose, true, LocalConfig.Current.LogRotationSizeInBytes));
		}

		/// <summary>
		/// Add a new logger, but not replace any, which are not null.
		/// </summary>
		public static void AddLogger(ILogger logger) {
			lock (lockObj) {
				var defLogger = loggers.FirstOrDefault(x => x != null && x.GetType() != typeof(TraceLogger));
				if (defLogger != null) {
					loggers.Add(logger);
				} else {
					var existingLogger = loggers.FirstOrDefault(x => x == null);
					if (existingLogger != null) {
						var index = loggers.IndexOf(existingLogger);
						loggers[index] = logger;
						loggers.Add(null);
					} else {
						throw new InvalidOperationException("Cannot add multiple loggers with PrintAgentImage.ApplicationInitialize and " +
							"file logger present. Remove any PrintAgentImage.ApplicationInitialize calls");
					}
				}
			}
		}

		/// <summary>
		/// Remove logger, if present
		/// </summary>
		public static void RemoveLogger(ILogger logger) {
			lock (lockObj)
				loggers.Remove(logger);
		}

		/// <summary>
		/// Log an error message
		/// </summary>
		/// <param name="messageFormat"></param>
		/// <param name="args"></param>
		public static void LogError(string messageFormat, params object[] args) {
			// Skips this known noisy message from thread-pool threads when no debugger is
			// attached.
			if (!Debugger.IsAttached && Thread.CurrentThread.IsThreadPoolThread && messageFormat == "Message threw exception") {
				// Known noise from thread pool threads, ignore
				return;
			}
			// Logging methods walk the list without the lock, so a logger added concurrently can
			// cause an enumeration exception.
			foreach (var logger in loggers) {
				if (logger != null)
					logger.LogError(messageFormat, args);
			}
		}

		/// <summary>
		/// Log an exception.
		/// </summary>
		public static void LogError(Exception exception, string messageFormat = null, params object[] args) {
			foreach (var logger in loggers) {
				if (logger != null)
					logger.LogError(exception, messageFormat, args);
			}
		}

		/// <summary>
		/// Log a warning message
		/// </summary>
		/// <param name="messageFormat"></param>
		/// <param name="args"></param>
		public static void LogWarning(string messageFormat, params object[] args) {
			foreach (var logger in loggers) {
				if (logger != null)
					logger.LogWarning(messageFormat, args);
			}
		}

		/// <summary>
		/// Log an info message
		/// </summary>
		/// <param name="messageFormat"></param>
		/// <param name="args"></param>
		public static void Log(string messageFormat, params object[] args) {
			foreach (var logger in loggers) {
				if (logger != null)
					logger.Log(messageFormat, args);
			}
		}

		/// <summary>
		/// Log a verbose message, if IncludeVerbose is true
		/// </summary>
		/// <param name="messageFormat"></param>
		/// <param name="args"></param>
		public static void LogVerbose(string messageFormat, params object[] args) {
			foreach (var logger in loggers) {
				if (logger != null)
					logger.LogVerbose(messageFormat, args);
			}
		}

		/// <summary>
		/// Should log messages include LogVerbose messages.
		/// </summary>
		public static bool IncludeVerbose {
			get {
				return includeVerbose;
			}
			// Applied to every current logger under the lock; loggers added later keep their own
			// setting.
			set {
				lock (lockObj) {
					foreach (var logger in loggers) {
						if (logger != null)
							logger.IncludeVerbose = value;
					}
					includeVerbose = value;
				}
			} 
		}

		public static ILogger[] GetLoggers() {
			return loggers.ToArray();
		}

		public static string SourceName {
			get {
				return sourceName;
			}
			private set {
				sourceName = value;
			}
		}
	}
}
