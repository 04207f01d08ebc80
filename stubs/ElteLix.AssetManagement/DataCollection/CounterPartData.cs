// Stand-in for AssetManagement's CounterPartData: the counters recorded for one monitored job.
using System;

namespace ElteLix.AssetManagement.DataCollection
{
    public class CounterPartData
    {
        /// <summary>PDL page counter when the job started, and at the break before it.</summary>
        public int PrintCounter { get; set; }
        public int PrevCounter { get; set; }
        public string User { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public string JobGUID { get; set; }
        public string ModelName { get; set; }
        public string Command { get; set; }
        public string Type { get; set; }
        public string Driver { get; set; }
        public int PresetId { get; set; }

        /// <summary>The device's life page counter at the last reading, and when the job started.</summary>
        public int ScanCounter { get; set; }
        public int ScanPrev { get; set; }
    }
}
