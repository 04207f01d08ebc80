using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.DeviceMonitoring;

namespace ElteLix.PrintAgent.Spooling.Windows
{
    /// <summary>
    /// Puts what the device monitor found out about a job into the job's contents.
    /// </summary>
    public sealed class ContentMapper
    {
        public static ContentMapper Instance { get; } = new ContentMapper();

        public void ReportMonitoredPageCounts(string jobGuid, Contents contents)
        {
            switch (DeviceMonitoringManager.Instance.GetDeviceMonitorResult(jobGuid))
            {
                case DeviceMonitorResult.CountsAgree:
                    contents.DeviceMonitorOutcome = DeviceMonitorOutcome.Confirmed;
                    break;
                case DeviceMonitorResult.ReplaceCount:
                    contents.DeviceMonitorOutcome = DeviceMonitorOutcome.Replaced;
                    break;
                case DeviceMonitorResult.UnableToMonitor:
                    contents.DeviceMonitorOutcome = DeviceMonitorOutcome.Suspicious;
                    break;
                default:
                    contents.DeviceMonitorOutcome = DeviceMonitorOutcome.Unknown;
                    break;
            }
        }
    }
}
