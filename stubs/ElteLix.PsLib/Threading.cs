// Stand-in for PsLibNetStd's Threading: runs a call with a time limit, trying again when it does not answer in time.
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace ElteLix.PsLibNetStd
{
    public static class Threading
    {
        /// <summary>
        /// Runs <paramref name="call"/> up to <paramref name="retryLimit"/> + 1 times, waiting at most
        /// <paramref name="timeoutMilliseconds"/> each time. False (and a default result) when no run answered in time;
        /// an exception of the call is passed on.
        /// </summary>
        public static bool WaitForResponse<T>(Func<T> call, int retryLimit, int timeoutMilliseconds, out T result)
        {
            for (var attempt = 0; attempt <= retryLimit; attempt++)
            {
                var task = Task.Run(call);
                try
                {
                    if (task.Wait(timeoutMilliseconds))
                    {
                        result = task.Result;
                        return true;
                    }
                }
                catch (AggregateException e) when (e.InnerExceptions.Count == 1)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            result = default;
            return false;
        }
    }
}
