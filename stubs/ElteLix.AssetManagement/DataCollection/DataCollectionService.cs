// Stand-in for AssetManagement's DataCollectionService: records the counters of monitored jobs.
using ElteLix.AssetManagement.DataCollection.Windows.Query;

namespace ElteLix.AssetManagement.DataCollection
{
    public static class DataCollectionService
    {
        /// <summary>Counters without a job: nothing asks for them, so they are not kept.</summary>
        public static void AddMonitorCounter(CounterPartData counterPart)
        {
        }

        /// <summary>Starts monitoring the job: reads the device's life counter as the job's starting point.</summary>
        public static void AddMonitorCounter(string jobGuid, int presetId, CounterPartData counterPart)
        {
            counterPart.PresetId = presetId;
            DeviceCollectionService.Track(jobGuid, counterPart);
        }

        /// <summary>The job's page count from its print data; the PDL counter moves on by as many pages.</summary>
        public static void UpdatePageCount(string jobGuid, int count)
        {
            DeviceCollectionService.AssignPageCount(jobGuid, count);
            DataCollectionBreaker.DataCollectionBreaker.Instance.Count(count);
        }

        /// <summary>1 when the device's count of the job is known, else 0.</summary>
        public static int GetMonitorPref(CollectionResult result) =>
            result == CollectionResult.Counted || result == CollectionResult.CountsAgree || result == CollectionResult.CountsDiffer ? 1 : 0;
    }
}
