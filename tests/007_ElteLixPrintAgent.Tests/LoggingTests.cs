using System;
using System.IO;
using System.Linq;
using System.Threading;
using ElteLix.PrintAgent.Logging;
using Xunit;

namespace ElteLix.PrintAgent.Tests
{
    public class LoggingTests
    {
        static string NewFolder() => Path.Combine(Path.GetTempPath(), "pa-log-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void CentralLoggingWritesToTheFileLogAndRotatesIt()
        {
            var folder = NewFolder();
            using var fileLogger = new FileLogger("agent", folder, false, true, 400);
            try
            {
                // Installs the default (file) logger of the process-wide Logger (the trimming test does so too, one at a time).
                Logger.InitializeDefaultLogging(fileLogger);
                Log.Info("job {0} posted", 7);
                Log.Verbose("not written while verbose is off");
                Logger.Error(new InvalidOperationException("outer", new TimeoutException("inner")), "posting failed");
                var text = File.ReadAllText(fileLogger.LogFilename);
                Assert.Contains("Info  job 7 posted", text);
                Assert.DoesNotContain("verbose is off", text);
                Assert.Contains("posting failed", text);
                Assert.Contains("Summary of multiple causes", text);

                // Passing the size limit moves the log out of the way; the next entry starts a fresh file.
                Log.Warning(new string('x', 400));
                Assert.True(SpinWait.SpinUntil(() => !File.Exists(fileLogger.LogFilename), TimeSpan.FromSeconds(10)));
                Log.Info("after rotation");
                text = File.ReadAllText(fileLogger.LogFilename);
                Assert.Contains("after rotation", text);
                Assert.DoesNotContain("job 7 posted", text);
                Assert.Throws<InvalidOperationException>(() => Logger.InitializeDefaultLogging(new TraceLogger("again")));
            }
            finally
            {
                Logger.RemoveLogger(fileLogger);
                fileLogger.Dispose();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RotatingWithoutASizeLimitKeepsTheArchivedLog()
        {
            var folder = NewFolder();
            using var fileLogger = new FileLogger("agent", folder, false, true, -1);
            try
            {
                fileLogger.RotateNow();
                Assert.True(SpinWait.SpinUntil(() => !File.Exists(fileLogger.LogFilename), TimeSpan.FromSeconds(10)));
                // The archive folder is tidied 100 ms after the move.
                Thread.Sleep(1000);
                Assert.Single(Directory.GetFiles(fileLogger.LogArchiveFolder, "agent.log", SearchOption.AllDirectories));
            }
            finally
            {
                fileLogger.Dispose();
                Directory.Delete(folder, true);
            }
        }
    }
}
