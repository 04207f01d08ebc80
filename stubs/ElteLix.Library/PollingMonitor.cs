// Stand-in for ElteLix.Library's PollingMonitor: a timer that calls OnPollTimer once per poll period, never overlapping itself.
using System;
using System.Threading;

namespace ElteLix.Library
{
    public abstract class PollingMonitor : IDisposable
    {
        private readonly TimeSpan pollPeriod;
        private readonly object timerLock = new object();
        private Timer timer;
        private int polling;

        protected PollingMonitor(TimeSpan defaultPollPeriod)
        {
            if (defaultPollPeriod <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(defaultPollPeriod), "Polling interval must be positive.");
            pollPeriod = defaultPollPeriod;
        }

        /// <summary>Starts polling after one period; starting a running timer does nothing.</summary>
        protected void StartTimer(object state)
        {
            lock (timerLock)
            {
                if (timer == null)
                    timer = new Timer(OnTimer, state, pollPeriod, pollPeriod);
            }
        }

        protected void StopTimer()
        {
            lock (timerLock)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        protected abstract void OnPollTimer(object state);

        private void OnTimer(object state)
        {
            // A poll that is still running when the next one is due makes that one skip.
            if (Interlocked.Exchange(ref polling, 1) == 1)
                return;
            try
            {
                OnPollTimer(state);
            }
            catch (Exception exception)
            {
                Log.ReportError("[PollingMonitor.OnTimer] Poll failed: {0}", exception.Message);
                Log.ReportException(exception);
            }
            finally
            {
                Interlocked.Exchange(ref polling, 0);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                StopTimer();
        }
    }
}
