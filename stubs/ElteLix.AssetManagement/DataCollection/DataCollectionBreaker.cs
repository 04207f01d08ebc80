// Stand-in for AssetManagement's DataCollectionBreaker: the running PDL page counter (pages counted in the jobs'
// print data), broken into one span per monitored job.
using ElteLix.AssetManagement.DataCollection;

namespace ElteLix.DataCollectionBreaker
{
    public class DataCollectionBreaker
    {
        public static DataCollectionBreaker Instance { get; } = new DataCollectionBreaker();

        readonly object sync = new object();
        int counter;
        int lastBreak;

        /// <summary>Adds pages the PDL collection counted.</summary>
        public void Count(int pages)
        {
            lock (sync)
                counter += pages;
        }

        /// <summary>The counter now and at the previous break; starts a new span.</summary>
        public PdlDataCollectionBackumper BreakThePdlDataCollection()
        {
            lock (sync)
            {
                var backumper = new PdlDataCollectionBackumper { PrintCounter = counter, PrevCounter = lastBreak };
                lastBreak = counter;
                return backumper;
            }
        }
    }
}
