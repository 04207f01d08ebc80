// Stand-in for the clientless agent's Logger: sets up the agent log (AgentLog) when the agent starts.
using System;
using System.Diagnostics;
using System.IO;

namespace ElteLix.PrintAgent.Util
{
    public static class Logger
    {
        /// <summary>A log larger than this is kept as ClientlessAgent.log.old and a new one begun.</summary>
        public const long MaxLogBytes = 10 * 1024 * 1024;

        public static void Initialize()
        {
            Directory.CreateDirectory(CoreSettings.DataFolder);
            var log = new FileInfo(AgentLog.Global.FilePath);
            if (log.Exists && log.Length > MaxLogBytes)
                File.Move(log.FullName, log.FullName + ".old", true);
            AgentLog.Global.Info($"Log started, process {Environment.ProcessId} ({Process.GetCurrentProcess().ProcessName})");
        }
    }
}
