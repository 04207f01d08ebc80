namespace ElteLix.PrintAgent
{
    using System.Threading;
    using ElteLix.PrintAgent.Logging;
    using System;

    internal static class SettingsEventObserver
    {
        private static RegisteredWaitHandle registeredWaitHandle;
        private static EventWaitHandle waitHandle;

        public static void StartWaitingForInvalidateEvent()
        {
            // A named, machine-visible event, so other processes can signal a settings change by
            // name.
            waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "SettingsChanged");

            // The callback also runs every 30 minutes on timeout. The event is manual-reset, so a
            // signal is taken back here before the refresh; otherwise it would fire again at once.
            registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(
                waitHandle, 
                (a, timedOut) =>
                    {
                        if (!timedOut) waitHandle.Reset();
                        Logger.Log("Refreshing settings because of {0}.", waitHandle.SafeWaitHandle.DangerousGetHandle());

                        SettingsManager.Instance.RefreshSettingsNow();
                    }, 
                null,
                TimeSpan.FromMinutes(30),
                executeOnlyOnce: false);
        }

        public static void StopWaitingForInvalidateEvent()
        {
            if (registeredWaitHandle != null)
            {
                registeredWaitHandle.Unregister(null);
                registeredWaitHandle = null;
            }

            if (waitHandle != null)
            {
                waitHandle.Close();
                waitHandle = null;
            }
        }
    }
}
