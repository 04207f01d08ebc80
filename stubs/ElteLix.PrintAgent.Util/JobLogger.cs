// Stand-in for the clientless agent's job logger: messages about a job go to the agent log with its id and file.
namespace ElteLix.PrintAgent.Util
{
    public class JobLogger
    {
        public void Log(string message, Job job, string filePath) => AgentLog.Global.Info($"{message} Job=\"{job?.PrintJob?.Id}\" File=\"{filePath}\"");

        public void LogWarning(string message, Job job, string filePath) => AgentLog.Global.Warning($"{message} Job=\"{job?.PrintJob?.Id}\" File=\"{filePath}\"");
    }
}
