namespace ElteLix.PrintAgent
{
    using ElteLix.PrintAgent.Logging;

    /// <summary>
    /// Counters of the agent's heartbeat: runs of the scheduled tasks, and heartbeat requests to the server and how many failed.
    /// </summary>
    public static class stats
    {
        public static int HeartbeatTick;
        public static int GetHeartbeatTick;
        public static int GetHeartbeatFailed;

        /// <summary>
        /// Logs a warning when every heartbeat request so far has failed, which points at no traffic reaching the server.
        /// </summary>
        public static void LogIfServerTrafficConnectivityIssue()
        {
            if (GetHeartbeatTick > 0 && GetHeartbeatFailed >= GetHeartbeatTick)
                Logger.LogWarning("None of the {0} heartbeat requests reached the server; check the network and proxy settings.", GetHeartbeatTick);
        }
    }
}
