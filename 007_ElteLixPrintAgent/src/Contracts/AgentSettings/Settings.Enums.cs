/*
 * Enums for agent settings covering schedules, data protection, log level, desired state and
 * page-count source.
 */
namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
    public enum ScheduleFrequency
    {
        /// <summary>
        /// Daily is pinned to 1, so Weekly is 2 and Monthly 3, and a zero value matches no member.
        /// </summary>
        Daily = 1,
        Weekly,
        Monthly
    }

    public enum ProtectionType
    {
        None,
        Hashed,
        Omitted
    }

    public enum LoggingLevel
    {
        None,
        ErrorsOnly,
        Default,
        Verbose
    }

    public enum DesiredAgentState
    {
        Enabled,
        Disabled,
        Uninstalled
    }

    public enum PageCountSourceGlobal
    {
        UseHeuristics,
        UsePageCountAlways,
        UseWindowsAlways
    }
}
