// Stand-in for AssetManagement's DeviceCollectionService: the queued printers and the jobs monitored on them; the
// counters are read from the SnmpDevice at each printer's address.
using System;
using System.Collections.Concurrent;
using ElteLix.AssetManagement.Snmp;

namespace ElteLix.AssetManagement.DataCollection.Windows.Query
{
    public static class DeviceCollectionService
    {
        static readonly ConcurrentDictionary<string, DeviceMonitorEntry> devices = new ConcurrentDictionary<string, DeviceMonitorEntry>(StringComparer.OrdinalIgnoreCase);
        static readonly ConcurrentDictionary<string, DeviceCollectionState> jobs = new ConcurrentDictionary<string, DeviceCollectionState>();

        /// <summary>Queues the printer (replacing an earlier entry of the same name).</summary>
        public static void QueueDevice(DeviceMonitorEntry entry) => devices[entry.PrinterName] = entry;

        internal static void Track(string jobGuid, CounterPartData counters)
        {
            var state = new DeviceCollectionState { JobGuid = jobGuid, Counters = counters, MonitorResult = CollectionResult.DeviceUnavailable };
            var lifeCount = ReadLifeCount(counters.ModelName);
            if (lifeCount.HasValue)
            {
                counters.ScanPrev = counters.ScanCounter = lifeCount.Value;
                state.IsMonitorReady = true;
                state.MonitorResult = CollectionResult.Waiting;
            }
            jobs[jobGuid] = state;
        }

        internal static void AssignPageCount(string jobGuid, int count)
        {
            if (jobs.TryGetValue(jobGuid, out var state))
                state.PageCount = count;
        }

        /// <summary>The job's state with a fresh device reading; null for a job that is not monitored.</summary>
        public static DeviceCollectionState DictGetValue(string jobGuid)
        {
            if (jobGuid == null || !jobs.TryGetValue(jobGuid, out var state))
                return null;
            if (state.IsMonitorReady)
            {
                var lifeCount = ReadLifeCount(state.Counters.ModelName);
                if (lifeCount.HasValue)
                {
                    state.Counters.ScanCounter = lifeCount.Value;
                    var pages = state.Counters.ScanCounter - state.Counters.ScanPrev;
                    state.MonitorResult = pages <= 0 ? CollectionResult.Waiting
                        : !state.PageCount.HasValue ? CollectionResult.Counted
                        : pages == state.PageCount ? CollectionResult.CountsAgree : CollectionResult.CountsDiffer;
                }
                else
                {
                    state.MonitorResult = CollectionResult.DeviceUnavailable;
                }
            }
            return state;
        }

        /// <summary>The counters of the job; throws when the device was never read for it.</summary>
        public static CounterPartData DictMapJobs(DeviceCollectionState state)
        {
            if (!state.IsMonitorReady)
                throw new InvalidOperationException($"Job {state.JobGuid} has no device reading.");
            return state.Counters;
        }

        static int? ReadLifeCount(string printerName)
        {
            if (printerName == null || !devices.TryGetValue(printerName, out var entry) || !entry.CollectCounters)
                return null;
            try
            {
                return new SnmpFetcher(entry.Address.ToString(), 161, Config.SnmpVersion.Version1, entry.Community ?? "public", TimeSpan.FromSeconds(2), 0)
                    .GetPrinterLifeCountAndStatus().LifeCount;
            }
            catch (TimeoutException)
            {
                return null;
            }
        }
    }
}
