// Stand-in for AssetManagement's DeviceMonitorEntry: a printer queued for collection.
using System.Net;

namespace ElteLix.AssetManagement.DataCollection.Windows.Query
{
    public class DeviceMonitorEntry
    {
        public DeviceMonitorEntry(IPAddress address, string printerName, string community, bool collectCounters, bool collectStatus)
        {
            Address = address;
            PrinterName = printerName;
            Community = community;
            CollectCounters = collectCounters;
            CollectStatus = collectStatus;
        }

        public IPAddress Address { get; }
        public string PrinterName { get; }
        /// <summary>Null: the default community "public".</summary>
        public string Community { get; }
        public bool CollectCounters { get; }
        public bool CollectStatus { get; }
    }
}
