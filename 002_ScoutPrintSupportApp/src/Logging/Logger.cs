/*
 * Static entry point that passes each log call on to every registered ILogger. Before
 * InitializeDefaultLogging runs, one TraceLogger named "noname" receives messages. Initialization
 * may run once; it replaces that list and sets SourceName, which marks it done. Loggers added
 * later join the list. Setting IncludeVerbose pushes the value to the loggers present at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScoutPrintSupportApp.Logging
{
    /// <summary>
    /// Main class for Logging.
    /// </summary>
    public static class Logger
    {
        private static bool _includeVerbose;
        private static readonly object LockObj = new();
        /// <summary>
        /// Add and remove build a new list and swap the reference instead of changing the old one,
        /// so a foreach that is already running keeps enumerating the list it started with.
        /// </summary>
        private static List<ILogger> _loggers = new(1) { new TraceLogger("noname") };

        private static void ThrowOnReinitialization()
        {
            // SourceName stays null until initialization finishes, so any later call throws here.
            if (SourceName is not null)
            {
                throw new InvalidOperationException("Logging cannot be re-initialized");
            }
        }

        /// <summary>
        /// Initializes logging; a trace logger is added only when requested.
        /// </summary>
        /// <param name="sourceName"> The name of the source of the logging messages</param>
        /// <param name="includeVerbose">Include verbose messages in the log</param>
        /// <param name="enableTraceLogger">Include a trace logger on log initialization</param>
        /// <exception cref="ArgumentException"></exception>
        public static void InitializeDefaultLogging(string sourceName, bool includeVerbose = false, bool enableTraceLogger = false)
        {
            if (string.IsNullOrWhiteSpace(sourceName)) throw new ArgumentException(nameof(sourceName));

            lock (LockObj)
            {
                ThrowOnReinitialization();

                try
                {
                    // Replacing the list drops the default logger and any logger added before this
                    // call; with enableTraceLogger false, no logger remains until AddLogger is
                    // used.
                    _loggers = [];
                    if (enableTraceLogger)
                    {
                        _loggers.Add(new TraceLogger(sourceName, includeVerbose));
                    }
                }
                catch (Exception)
                {
                    // If building the list throws, a TraceLogger with verbose on is installed
                    // instead and initialization still completes.
                    _loggers = new(1) { new TraceLogger(sourceName, true) };
                }

                // The flag is only stored here; existing loggers keep their own IncludeVerbose
                // until the property setter runs.
                _includeVerbose = includeVerbose;

                SourceName = sourceName;
            }

        }

        public static void AddLogger(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            // ensures that this is replicated atomically
            _loggers = new List<ILogger>(_loggers) { logger };
        }

        public static void RemoveLogger(ILogger logger)
        {
            // ensures that this is replicated atomically
            _loggers = _loggers.Where(x => x != logger).ToList();
        }

        public static void LogError(string messageFormat, params object[] args)
        {
            foreach (ILogger logger in _loggers)
            {
                logger.LogError(messageFormat, args);
            }
        }

        public static void LogError(Exception exception, string messageFormat = null, params object[] args)
        {
            foreach (ILogger logger in _loggers)
            {
                // A null format becomes empty, which FormattedLogger treats as logging the
                // exception only.
                logger.LogError(exception, messageFormat ?? string.Empty, args);
            }
        }

        public static void Log(string messageFormat, params object[] args)
        {
            foreach (ILogger logger in _loggers)
            {
                logger.Log(messageFormat, args);
            }
        }

        public static void LogVerbose(string messageFormat, params object[] args)
        {
            foreach (ILogger logger in _loggers)
            {
                logger.LogVerbose(messageFormat, args);
            }
        }

        public static bool IncludeVerbose
        {
            get => _includeVerbose;
            set
            {
                _includeVerbose = value;
                lock (LockObj)
                    _loggers.ForEach(logger => logger.IncludeVerbose = _includeVerbose);
            }
        }

        public static ILogger[] GetLoggers()
        {
            // Returns a copy, so callers cannot change the registered list through it.
            lock (LockObj)
                return _loggers.ToArray();
        }

        public static string SourceName { get; private set; }
    }
}
