// Stand-in for ElteLix.Library's ClusterInformation: answers from the in-memory spooler (a cluster serves printers of a virtual server).
using System.Linq;

namespace ElteLix.Library
{
    public static class ClusterInformation
    {
        public static bool IsClusterServer => InMemorySpooler.ListPrinters().Any(p => !string.IsNullOrEmpty(p.ServerName));
    }
}
