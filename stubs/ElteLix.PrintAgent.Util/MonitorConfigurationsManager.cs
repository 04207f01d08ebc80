// Stand-in for the clientless agent's MonitorConfigurationsManager: which port monitor handles direct print jobs.
namespace ElteLix.PrintAgent.Util
{
    public static class MonitorConfigurationsManager
    {
        public const string DefaultInterceptMonitorType = "Intercept";

        public static string DirectPrintMonitorType { get; set; } = "Direct";
    }
}
