using System.Linq;
using System.Printing;
using ElteLix.SecurePullPrint.Service;

namespace ElteLix.SecurePullPrint.Core
{
    public static class FendeNorer
    {
        public static PrintQueue GetInstalledFendeNorer()
        {
            using (var server = new PrintServer())
            {
                // Deferred query: every enumeration below calls GetPrintQueues again, so the
                // server is queried up to twice. A queue matches if its port name contains
                // "fendenor" in any case, or equals "SecureDeliveryPort" exactly.
                var printQueues = from x in server.GetPrintQueues()
                                  where x.QueuePort?.Name?.IndexOf("fendenor", System.StringComparison.OrdinalIgnoreCase) >= 0 || x.QueuePort?.Name == "SecureDeliveryPort"

                                  select x;
                // SingleOrDefault throws if two matching queues share the configured name; with no
                // such queue, the first match is used, or null when none match.
                var fendeNorer =
                    printQueues.Where(queue => queue.FullName == Settings.FendeNorerName).SingleOrDefault()
                    ?? printQueues.FirstOrDefault();
                
                return fendeNorer;
            }
        }

        public static string GetInstalledFendeNorerName()
        {
            using (var fendeNorer = GetInstalledFendeNorer())
                return fendeNorer?.FullName;
        }
    }
}
