using System;
using System.Collections.Generic;
using System.Linq;
using ElteLix.AssetManagement.Snmp;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Logging;
using ElteLix.PrintAgent.Spooling;
using AssetCollectors = ElteLix.AssetManagement.Collectors;

namespace ElteLix.PrintAgent.DeviceMonitoring
{
    /// <summary>
    /// The monitored devices and jobs, and the end-of-job comparison of the device monitor.
    /// </summary>
    public sealed partial class DeviceMonitoringManager
    {
        /// <summary>
        /// A printer polled over SNMP, shared by the queues that print to its address.
        /// </summary>
        public sealed class Device
        {
            private readonly DeviceMonitoringManager manager;
            private readonly Action<Device> printingChanged;
            private bool printing;
            private int printerPagesPrinted;

            public Device(DeviceMonitoringManager manager, string ipAddress, int port, Config.SnmpVersion snmpVersion, string community, TimeSpan timeout, Action<Device> printingChanged)
            {
                this.manager = manager;
                this.printingChanged = printingChanged;
                IpAddress = ipAddress;
                Port = port;
                SnmpVersion = snmpVersion;
                Community = community;
                Timeout = (int)timeout.TotalMilliseconds;
                HandlerCount = 1;
            }

            public string IpAddress { get; }
            public int Port { get; }
            public Config.SnmpVersion SnmpVersion { get; }
            public string Community { get; }
            /// <summary>SNMP request time-out in milliseconds.</summary>
            public int Timeout { get; }
            /// <summary>Number of queues that print to this device.</summary>
            public int HandlerCount { get; set; }
            public int ConsecutiveSnmpFailures { get; set; }
            public AssetCollectors.AssetDataEnums.PrinterStatus PrinterStatus { get; set; }
            public int PrinterBaseCount { get; set; }
            public int IdleStateCount { get; set; }
            public string LastKnownDeviceFriendlyStatus { get; set; }

            /// <summary>The device's life page counter at the last reading.</summary>
            public int PrinterPagesPrinted
            {
                get => printerPagesPrinted;
                set
                {
                    printerPagesPrinted = value;
                    DeviceTime = DateTimeOffset.Now;
                }
            }

            /// <summary>When the life page counter was last read.</summary>
            public DateTimeOffset DeviceTime { get; private set; } = DateTimeOffset.Now;

            /// <summary>A change is handed to the manager.</summary>
            public bool Printing
            {
                get => printing;
                set
                {
                    if (printing == value) return;
                    printing = value;
                    if (value) IdleStateCount = 0;
                    printingChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// A print job monitored on its queue's device. Setting another document starts over: the results of the
        /// earlier document are dropped.
        /// </summary>
        public sealed class Job
        {
            private readonly IDeviceMonitorConfiguration configuration;
            private readonly TimeSpan estimatedPrintTime;
            private string documentGuid;

            public Job(string documentGuid, string printerName, bool monitorDevice, Dictionary<int, string> deviceStatusHistory, Contents contents, TimeSpan estimatedPrintTime, IDeviceMonitorConfiguration configuration)
            {
                this.documentGuid = documentGuid;
                this.estimatedPrintTime = estimatedPrintTime;
                this.configuration = configuration;
                PrinterForDiagnostics = printerName;
                MonitorDevice = monitorDevice;
                DeviceStatusHistory = deviceStatusHistory;
                Contents = contents;
            }

            public string DocumentGuid
            {
                get => documentGuid;
                set
                {
                    if (documentGuid == value) return;
                    documentGuid = value;
                    DevicePagesPrinted = DeviceJobPagesPrinted = 0;
                    DeviceMonitorResult = DeviceMonitorResult.NoConclusion;
                    EndOfJobComparisonSet = JobFinished = JobTimedOut = false;
                    DeviceResult = string.Empty;
                    DeviceTimeEnd = null;
                }
            }

            /// <summary>The queue the job prints on.</summary>
            public string PrinterForDiagnostics { get; }
            public bool MonitorDevice { get; set; }
            /// <summary>Device status at each end-of-job evaluation, in order.</summary>
            public Dictionary<int, string> DeviceStatusHistory { get; }
            /// <summary>Contents the result is reported to, if any.</summary>
            public Contents Contents { get; }

            /// <summary>The job's page count less one, as assigned from the print data.</summary>
            public int PageCounter { get; set; }
            /// <summary>Pages the device is expected to print for the job.</summary>
            public int DeviceExpectedLifeCount => PageCounter + 1;
            public int DevicePagesPrinted { get; set; }
            public int DeviceJobPagesPrinted { get; set; }
            public DeviceMonitorResult DeviceMonitorResult { get; set; } = DeviceMonitorResult.NoConclusion;
            public string DeviceResult { get; set; } = string.Empty;
            public string DeviceTimeEnd { get; set; }
            public DeviceState LastKnownDeviceStatus { get; set; }
            public int IdleAgainstJobCount { get; set; }
            public int LastLifeCount { get; set; }
            /// <summary>Percent of the expected pages printed, and of the estimated print time passed.</summary>
            public double ActualProgress { get; set; }
            public double EstimatedProgress { get; set; }
            public JobStatus JobStatus { get; set; }
            public DateTime JobStarted { get; set; } = DateTime.Now;
            public bool JobEvaluated { get; set; }
            public bool EndOfJobComparisonSet { get; set; }
            public bool JobFinished { get; set; }
            public bool JobTimedOut { get; set; }
            public bool ProcessAutomaticallyCanceledFromTimeout { get; set; }
            public string CanceledFromTimeoutFriendlyDescription { get; set; } = string.Empty;

            /// <summary>
            /// How long the job may take: the given estimate (or the default one), at least the time the expected pages take at
            /// the default pages per minute, kept within the minimum and maximum.
            /// </summary>
            public TimeSpan EstimatedMonitorTime
            {
                get
                {
                    var estimate = estimatedPrintTime > TimeSpan.Zero ? estimatedPrintTime : configuration.DefaultEstimatedPrintTime;
                    if (configuration.DefaultPpm > 0)
                    {
                        var atPpm = TimeSpan.FromMinutes((double)DeviceExpectedLifeCount / configuration.DefaultPpm);
                        if (atPpm > estimate) estimate = atPpm;
                    }
                    if (estimate < configuration.MinEstimatedPrintTime) estimate = configuration.MinEstimatedPrintTime;
                    if (estimate > configuration.MaxEstimatedPrintTime) estimate = configuration.MaxEstimatedPrintTime;
                    return estimate;
                }
            }
        }

        /// <summary>
        /// Settles the job's result once its device is idle: the pages the device counted against the pages expected.
        /// A job with no page counted is only settled (unable to monitor) once its estimated print time has passed.
        /// Returns whether the job was settled; a settled job is entered in <paramref name="updateResults"/>.
        /// </summary>
        private bool ProcessEndOfJobComparison(Device device, AssetCollectors.AssetDataEnums.PrinterStatus printerStatus, KeyValuePair<string, Job> entry, bool anyJobsMonitored, Dictionary<string, bool> updateResults)
        {
            var job = entry.Value;
            job.JobEvaluated = true;
            job.IdleAgainstJobCount = device.IdleStateCount;
            job.LastKnownDeviceStatus = ToDeviceState(device, printerStatus);
            job.DeviceStatusHistory[job.DeviceStatusHistory.Count] = PrinterStatusCollector.GetFriendlyName(printerStatus);
            job.LastLifeCount = device.PrinterPagesPrinted;
            job.JobTimedOut = ExceededEstimatedPrintTime(job);

            var expected = job.DeviceExpectedLifeCount;
            job.ActualProgress = expected > 0 ? Math.Min(100.0, 100.0 * job.DevicePagesPrinted / expected) : 0;
            job.EstimatedProgress = Math.Min(100.0, 100.0 * (DateTime.Now - job.JobStarted).TotalMilliseconds / Math.Max(1.0, job.EstimatedMonitorTime.TotalMilliseconds));

            if (!anyJobsMonitored) return false;

            if (job.DevicePagesPrinted == 0)
            {
                if (!job.JobTimedOut) return false;
                job.JobStatus = JobStatus.NotPrinted;
                job.DeviceMonitorResult = DeviceMonitorResult.UnableToMonitor;
                job.ProcessAutomaticallyCanceledFromTimeout = true;
                job.CanceledFromTimeoutFriendlyDescription = $"No page printed within {job.EstimatedMonitorTime}";
            }
            else
            {
                job.JobStatus = JobStatus.Printed;
                job.DeviceMonitorResult = job.DevicePagesPrinted == expected ? DeviceMonitorResult.CountsAgree
                    : job.DevicePagesPrinted <= configuration.ReplacePageCountLowerThreshold ? DeviceMonitorResult.ReplaceCount
                    : DeviceMonitorResult.UnableToMonitor;
            }
            updateResults[job.DocumentGuid] = true;
            return true;
        }

        /// <summary>
        /// Reports the settled results to the jobs' contents and takes them off <paramref name="updateResults"/>;
        /// <paramref name="processedJobs"/> tells whether there was any.
        /// </summary>
        private void RemoveResults(Dictionary<string, bool> updateResults, out bool processedJobs)
        {
            processedJobs = false;
            foreach (var result in updateResults.Where(r => r.Value).ToList())
            {
                var job = jobs.Values.FirstOrDefault(j => j.DocumentGuid == result.Key);
                if (job?.Contents != null) UpdateJobContent(job.Contents, result.Key);
                updateResults.Remove(result.Key);
                processedJobs = true;
            }
        }

        /// <summary>
        /// A device started or stopped printing; when it stops, it is polled again at once.
        /// </summary>
        private void Handle(Device device)
        {
            Logger.LogInfo($"[{GetType().Name}] {device.IpAddress}:{device.Port} Printing: {device.Printing}");
            if (!device.Printing) monitorDevicesEvent.Set();
        }

        private static DeviceState ToDeviceState(Device device, AssetCollectors.AssetDataEnums.PrinterStatus printerStatus)
        {
            if (device.ConsecutiveSnmpFailures > 0) return DeviceState.Offline;
            switch (printerStatus)
            {
                case AssetCollectors.AssetDataEnums.PrinterStatus.Idle: return DeviceState.Idle;
                case AssetCollectors.AssetDataEnums.PrinterStatus.Printing:
                case AssetCollectors.AssetDataEnums.PrinterStatus.Warmup: return DeviceState.Busy;
                case AssetCollectors.AssetDataEnums.PrinterStatus.InErrorState: return DeviceState.Error;
                default: return DeviceState.Unknown;
            }
        }
    }
}
