// Stand-in for AssetManagement's result of monitoring a job at its device.
namespace ElteLix.AssetManagement.DataCollection.Windows.Query
{
    public enum CollectionResult
    {
        /// <summary>The device printed no page of the job yet.</summary>
        Waiting,
        /// <summary>The device counted pages; no page count from the print data to compare.</summary>
        Counted,
        CountsAgree,
        CountsDiffer,
        DeviceUnavailable,
    }
}
