// Stand-in for the maker's Beacon job contracts: what a job holds and how it is printed.
namespace Beacon.Contracts
{
    public class Contents
    {
        public string DataType { get; set; }
        public string PDL { get; set; }
        public bool Duplex { get; set; }
        public int NUp { get; set; }
        public Orientation Orientation { get; set; }
        public string PaperSize { get; set; }
        public Source Source { get; set; }
        public int Heuristic { get; set; }
        public DeviceMonitorOutcome DeviceMonitorOutcome { get; set; }
        public Counts Counts { get; set; }
        public string FinishingOptions { get; set; }
    }
}
