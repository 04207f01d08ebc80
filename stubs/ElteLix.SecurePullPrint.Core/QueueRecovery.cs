// Stand-in for ElteLix.SecurePullPrint.Core.QueueRecovery (maker's library, not in the repository).
using System;
using System.Collections.Concurrent;

namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>
    /// Runs changes to one print queue one at a time. A failed change is logged with the queue name and
    /// passed on to the caller.
    /// </summary>
    public static class QueueRecovery
    {
        private static readonly ConcurrentDictionary<string, object> Locks =
            new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public static void RunQueueAction(string queueName, Action action)
        {
            lock (Locks.GetOrAdd(queueName ?? string.Empty, _ => new object()))
            {
                try
                {
                    action();
                }
                catch (Exception x)
                {
                    Logger.LogError(x, $"[QueueRecovery.RunQueueAction] Action on queue '{queueName}' failed.");
                    throw;
                }
            }
        }
    }
}
