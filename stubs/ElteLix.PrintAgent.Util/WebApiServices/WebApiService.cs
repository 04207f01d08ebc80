// Stand-in for the clientless agent's cloud web API client: the calls it would send are kept in memory.
using System.Collections.Concurrent;
using ElteLix.PrintAgent.Util;

namespace ElteLix.PrintAgent.WebApiServices
{
    public static class WebApiService
    {
        /// <summary>Telemetry events reported, in order.</summary>
        public static ConcurrentQueue<object> ReportedTelemetryEvents { get; } = new ConcurrentQueue<object>();

        /// <summary>Ids of the jobs registered for secure release.</summary>
        public static ConcurrentQueue<string> RegisteredReleaseIds { get; } = new ConcurrentQueue<string>();

        public static void ReportTelemetryEvent(object telemetryEvent) => ReportedTelemetryEvents.Enqueue(telemetryEvent);

        public static void RegisterReleaseId(Job job) => RegisteredReleaseIds.Enqueue(job.PrintJob.Id);
    }
}
