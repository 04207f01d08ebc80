using System;
using System.Threading.Tasks;
using ElteLix.PrintAgent.Util;

namespace ElteLix.PrintAgent.Interop.Telemetry
{
    /// <summary>
    /// Runs a telemetry report of the clientless agent; a failed report is logged and does not reach the caller,
    /// unless a synchronous caller asks for the failure.
    /// </summary>
    public static class LocalJobTelemetryReport
    {
        /// <summary>Starts the report on the thread pool and returns at once.</summary>
        public static Task ExecuteAsync(Action report)
        {
            return Task.Run(() => ExecuteSync(report, true));
        }

        /// <summary>Runs the report; a failure is logged, and thrown again unless <paramref name="dontThrow"/>.</summary>
        public static void ExecuteSync(Action report, bool dontThrow = false)
        {
            try
            {
                report();
            }
            catch (Exception e)
            {
                AgentLog.Global.Error("Telemetry report failed", e);
                if (!dontThrow)
                    throw;
            }
        }
    }
}
