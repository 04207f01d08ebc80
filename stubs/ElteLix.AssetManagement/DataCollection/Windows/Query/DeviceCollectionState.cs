// Stand-in for AssetManagement's DeviceCollectionState: where the monitoring of one job stands.
namespace ElteLix.AssetManagement.DataCollection.Windows.Query
{
    public class DeviceCollectionState
    {
        public string JobGuid { get; set; }
        /// <summary>True once the device's life counter was read when the job started.</summary>
        public bool IsMonitorReady { get; set; }
        public CollectionResult MonitorResult { get; set; }
        /// <summary>The job's page count from its print data, once assigned.</summary>
        public int? PageCount { get; set; }
        public CounterPartData Counters { get; set; }
    }
}
