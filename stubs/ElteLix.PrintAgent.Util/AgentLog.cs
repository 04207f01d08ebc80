// Stand-in for the clientless agent's AgentLog: timestamped lines appended to ClientlessAgent.log in the agent's data folder.
using System;
using System.IO;

namespace ElteLix.PrintAgent.Util
{
    public class AgentLog
    {
        public static AgentLog Global { get; } = new AgentLog();

        readonly object sync = new object();

        public string FilePath => Path.Combine(CoreSettings.DataFolder, "ClientlessAgent.log");

        public void Info(string message) => Write("INFO", message);

        public void Warning(string message) => Write("WARN", message);

        public void Error(string message, Exception exception) => Write("ERROR", exception == null ? message : message + " " + exception);

        void Write(string level, string message)
        {
            lock (sync)
            {
                Directory.CreateDirectory(CoreSettings.DataFolder);
                File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
            }
        }
    }
}
