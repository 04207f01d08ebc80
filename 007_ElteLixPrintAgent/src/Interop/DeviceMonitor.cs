/*
 * Exposes job and printer monitoring by handing work to the device-collection and data-collection
 * services. MonitorPrinter queues a device entry for an address. StartMonitoringJob records a
 * counter snapshot together with the printer's configured counter part, keyed by job guid when one
 * is given. The query methods look up per-job state by guid and return their results through out
 * parameters.
 */
using ElteLix.AssetManagement.DataCollection;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Util;
using ElteLix.AssetManagement.DataCollection.Windows.Query;
using ElteLix.PrintAgent.WebApiServices;
using System;
using System.Linq;
using System.Net;
using System.Threading;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// Monitor whether print job succeeded or failed.
    /// </summary>
    class DeviceMonitor : IDeviceMonitor
    {
        static DeviceMonitor()
        {
        }

        public DeviceMonitor(){}

        /// <summary>
        /// Monitor printer and print job.
        /// </summary>
        public void MonitorPrinter(string printerName, string ipAddr)
        {
            // IPAddress.Parse throws on a null or malformed address, so the exception reaches the
            // caller and nothing is queued.
            DeviceCollectionService.QueueDevice(new DeviceMonitorEntry(IPAddress.Parse(ipAddr), printerName, null, true, true));
        }

        /// <summary>
        /// Start Monitoring some print job
        /// </summary>
        public void StartMonitoringJob(string printerName, string jobGuid)
        {
            AgentLog.Global.Info($"Event=\"PdlCount:StartMonitoring\" JobGuid=\"{jobGuid}\"");

            // The configuration is parsed again from the registry settings on every call, so edits
            // take effect for the next job.
            DeviceCollectionConfiguration setting = DeviceCollectionConfiguration.Parse(ElteLix.AssetManagement.RegistryUtil.DeviceCollectionSettings);

            // The null-conditional covers both a missing configuration and one without counter
            // parts; in either case nothing is recorded.
            if (setting?.printCounterParts == null)
            {
                return;
            }

            AgentLog.Global.Info($"Event=\"PdlCount:StartMonitoring\" Message=\"Applying backumper count for [{printerName}] for job [{jobGuid}]\"");

            // A null snapshot means there are no previous and current counters to record, so the
            // job goes unmonitored.
            PdlDataCollectionBackumper backumper =
                DataCollectionBreaker.DataCollectionBreaker.Instance.BreakThePdlDataCollection();
            if (backumper == null)
            {
                AgentLog.Global.Info($"Event=\"PdlCount:StartMonitoring\" JobGuid=\"{jobGuid}\" Message=\"Can not get backumper data collection\"");
                return;
            }
            // The match uses case-sensitive string Equals on Name, and the first entry wins if
            // names repeat.
            PrintCounterPart printCounterParts = setting.printCounterParts.FirstOrDefault(c => c.Name.Equals(printerName));
            if (printCounterParts == null)
            {
                AgentLog.Global.Info($"Event=\"PdlCount:StartMonitoring\" JobGuid=\"{jobGuid}\" Message=\"Can not get print counter part for printer {printerName}\"");
                return;
            }

            AgentLog.Global.Info($"SecureDirect_Trace: Saving counter settings, printer: {printerName}, job: {jobGuid}, prevCounter: {backumper.PrevCounter}, newCounter: {backumper.PrintCounter}");

            // Joins the counter snapshot with the matched counter part's settings, the current
            // user and the local start time.
            CounterPartData counterPart = new CounterPartData()
            {
                PrintCounter = backumper.PrintCounter,
                PrevCounter = backumper.PrevCounter,
                User = Environment.UserName,
                StartTime = DateTimeOffset.Now,
                JobGUID = jobGuid,
                ModelName = printCounterParts.Name,
                Command = printCounterParts.Command,
                Type = printCounterParts.Type,
                Driver = printCounterParts.Driver,
                PresetId = printCounterParts.PresetId
            };

            // Exactly one branch runs: a null guid uses the overload without a key, and otherwise
            // the record is stored under the guid and preset id.
            if (jobGuid == null)
            {
                DataCollectionService.AddMonitorCounter(counterPart);
            }

            if (jobGuid != null)
            {
                DataCollectionService.AddMonitorCounter(jobGuid, printCounterParts.PresetId, counterPart);
            }

            AgentLog.Global.Info($"SecureDirect_Trace: Finished Saving Data Counter");
        }

        /// <summary>
        /// Assign the page counter for the printJob.
        /// </summary>
        public void AssignPageCounterCount(string jobGuid, int count)
        {
            AgentLog.Global.Info($"SecureDirect_Trace: Assigning Page Count, jobGuid: {jobGuid}, counter: {count}");

            DataCollectionService.UpdatePageCount(jobGuid, count);
        }
        
        /// <summary>
        /// Check if the automatic monitoring is enabled.
        /// </summary>
        public void IsMonitoringEnabled(out bool isMonitoring)
        {
            var settings = SettingsManager.Settings;

            isMonitoring = settings.Components.PrintMonitor;
        }

        /// <summary>
        /// Check whether the agent is under active mode
        /// </summary>
        public void IsActiveMode(out bool isActiveMode)
        {
            JobProcessorContext.Instance.IsAgentActive(out isActiveMode);
        }

        /// <summary>
        /// Check if current job is traced
        /// </summary>
        public void IsMonitoringJob(string jobGuid, out bool isMonitoring)
        {
            AgentLog.Global.Info($"SecureDirect_Trace: Checking if this job is monitored: {jobGuid}");

            // A job with no stored state is reported as not monitored rather than as an error.
            DeviceCollectionState log = DeviceCollectionService.DictGetValue(jobGuid);
            if (log == null)
            {
                isMonitoring = false;
                return;
            }

            isMonitoring = log.IsMonitorReady;
            AgentLog.Global.Info($"SecureDirect_Trace: Monitor flag for job [{jobGuid}] is {isMonitoring}");
        }

        /// <summary>
        /// Get count of monitor and counter of the job.
        /// </summary>
        public void GetMonitoredCount(string jobGuid, out int monitorCountResult, out int count)
        {
            DeviceCollectionState log = DeviceCollectionService.DictGetValue(jobGuid);

            // Shouldnt be getting into this case.
            if (log == null)
            {
                // Both outputs must be assigned before returning, so a missing job yields zeros.
                monitorCountResult = 0;
                count = 0;
                return;
            }

            monitorCountResult = DataCollectionService.GetMonitorPref(log.MonitorResult);

            count = 0;
            try
            {
                CounterPartData collection = DeviceCollectionService.DictMapJobs(log);
                // The count is the scan counter difference; for example, ScanCounter 120 and
                // ScanPrev 115 give 5.
                count = collection.ScanCounter - collection.ScanPrev;
            }
            catch (Exception e)
            {
                // monitorCountResult is already set at this point, so a failure here leaves only
                // count at zero.
                AgentLog.Global.Error("Unable to determine simulated QR Code counter difference, defaulting to unapplied", e);
            }
        }
    }
}
