// Stand-in for ElteLix.Library's EventHelper: raises an event's handlers in turn, on the caller's thread or on the thread pool.
using System;
using System.Threading;

namespace ElteLix.Library
{
    public static class EventHelper
    {
        /// <summary>Calls every handler of <paramref name="handler"/> on this thread; a null handler does nothing.</summary>
        public static void Invoke<T>(Delegate handler, object sender, T e) where T : EventArgs
        {
            if (handler == null)
                return;
            foreach (Delegate single in handler.GetInvocationList())
                single.DynamicInvoke(sender, e);
        }

        /// <summary>Queues every handler on the thread pool; a handler that throws is logged.</summary>
        public static void InvokeAsync<T>(Delegate handler, object sender, T e) where T : EventArgs
        {
            if (handler == null)
                return;
            foreach (Delegate single in handler.GetInvocationList())
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        single.DynamicInvoke(sender, e);
                    }
                    catch (Exception exception)
                    {
                        Log.ReportError("[EventHelper.InvokeAsync] An event handler failed: {0}", exception.InnerException?.Message ?? exception.Message);
                        Log.ReportException(exception.InnerException ?? exception);
                    }
                });
            }
        }
    }
}
