// Stand-in for the clientless agent's cloud web API client: the calls it would send are kept in memory.
using System.Collections.Concurrent;
using ElteLix.PrintAgent.Util;

namespace ElteLix.PrintAgent.WebApiServices
{
    public static class WebApiService
    {
        /// <summary>Telemetry events reported, in order.</summary>
        public static ConcurrentQueue<object> ReportedTelemetryEvents { get; } = new ConcurrentQueue<object>();

        public static void ReportTelemetryEvent(object telemetryEvent) => ReportedTelemetryEvents.Enqueue(telemetryEvent);

        /// <summary>Registers the job for secure release with the cloud; nothing here asks the cloud for it, so nothing is kept.</summary>
        public static void RegisterReleaseId(Job job)
        {
        }
    }
}
