namespace ElteLix.PrintAgent
{
    /// <summary>
    /// Names of the agent's scheduled tasks (each also names the task's registry key).
    /// </summary>
    public static class TaskNames
    {
        public const string HealthReporting = "HealthReporting";
        public const string AgentUpdate = "AgentUpdate";
        public const string OfflinePosting = "OfflinePosting";
        public const string AutomaticFileUpload = "AutomaticFileUpload";
    }
}
