/*
 * Enums for device monitoring: the device's state, the result of a monitoring pass, and the
 * outcome kept with a job. The last one is declared here but lives in the Contracts namespace.
 */
namespace ElteLix.PrintAgent.DeviceMonitoring
{
    public enum DeviceState
    {
        Unknown,
        Idle,
        Busy,
        Offline,
        Error
    };

    public enum DeviceMonitorResult
    {
        Unknown,
        NotMonitored,
        IsMonitoring,
        UnableToMonitor,
        CountsAgree,
        ReplaceCount,
        NoConclusion
    }
}

namespace ElteLix.PrintAgent.Contracts
{
    public enum DeviceMonitorOutcome
    {
        Unknown,
        Confirmed,
        Suspicious,
        Replaced
    }
}
