using System;
using System.Runtime.InteropServices;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// Provides an API for monitoring pages as they are being printed.
    /// </summary>
    [Guid("1ACD73DB-8044-40C9-9CB0-FBEAA7A645BA")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IDeviceMonitor
    {
        /// <summary>
        /// Monitors the printer by host name or IP address.
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        /// <param name="ipAddr">The ip address.</param>
        void MonitorPrinter(string printerName, string ipAddr);

        /// <summary>
        /// Starts the monitoring job.
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        /// <param name="jobGuid">The job unique identifier.</param>
        void StartMonitoringJob(string printerName, string jobGuid);

        /// <summary>
        /// Assigns the page counter count.
        /// </summary>
        /// <param name="jobGuid">The job unique identifier.</param>
        /// <param name="count">The count.</param>
        void AssignPageCounterCount(string jobGuid, int count);

        /// <summary>
        /// Determines whether [is monitoring enabled].
        /// </summary>
        /// <param name="isMonitoring">true if is monitoring is enabled.</param>
        void IsMonitoringEnabled(out bool isMonitoring);

        /// <summary>
        /// Determines whether [is active mode].
        /// </summary>
        /// <param name="isActiveMode">true is active mode.</param>
        void IsActiveMode(out bool isActiveMode);

        /// <summary>
        /// Determines whether [is monitoring job] [the specified job unique identifier].
        /// </summary>
        /// <param name="jobGuid">The job unique identifier.</param>
        /// <param name="isMonitoring">true if is monitoring.</param>
        void IsMonitoringJob(string jobGuid, out bool isMonitoring);

        /// <summary>
        /// Gets the monitored count for the specified job.
        /// </summary>
        /// <param name="jobGuid">The job unique identifier.</param>
        /// <param name="monitorCountResult">true means job count is found, else false</param>
        /// <param name="count">The page count.</param>
        void GetMonitoredCount(string jobGuid, out int monitorCountResult, out int count);
    }
}
