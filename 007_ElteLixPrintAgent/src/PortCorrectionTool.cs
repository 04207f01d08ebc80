namespace ElteLix.PrintAgent
{
    using System;
    using System.Management;
    using Contracts;
    using Logging;
    using Library;
    using Microsoft.Win32;
    using ElteLix.PrintAgent;

    /// <summary>
    /// The PortCorrectionTool class handles automatic correction of Evritro printer port IP addresses in the case
    /// that a store number or site IP address change is made post printer install.
    /// </summary>
    internal sealed class PortCorrectionTool
    {
        private static PortCorrectionTool _instance;

        private PortCorrectionTool()
        {
            // The cast throws if PrintServer is stored as a non-DWORD. A missing value defaults to
            // 0, which means not a print server.
            var isPrintServer = (int) RegistryOperations.ReadRegistryValue("SOFTWARE\\ElteLix\\PrintAgent\\PrintTracker", "PrintServer", 0) == 1;
            if (isPrintServer)
            {   // Only run on print servers
                Logger.Log("[PortCorrectionTool] Initializing and listening for SettingsChanged events");

                // If settings are already loaded, they are read now, since the SettingsChanged
                // event has already fired for that load.
                if (SettingsManager.Instance.SettingsLoaded)
                {
                    this.ReadSettings();
                }

                // Subscribes only on print servers; on other machines the instance does nothing.
                SettingsManager.Instance.SettingsChanged += this.OnSettingsChanged;
            }
        }

        public static void Start()
        {
            // Not thread-safe; concurrent first calls can create two instances and subscribe
            // twice.
            if (_instance == null)
            {
                _instance = new PortCorrectionTool();
            }
        }

        private void OnSettingsChanged(
            object sender,
            EventArgs e)
        {
            this.ReadSettings();
        }

        /// <summary>
        /// With AutoSchedule on, the port correction tool runs as a daily Windows scheduled task (and after boot);
        /// with it off, the task is removed.
        /// </summary>
        private void ReadSettings()
        {
            var task = new TaskScheduler.PortCorrectionToolScheduledTask();
            if (SettingsManager.Settings.PortCorrectionTool?.AutoSchedule == true)
            {
                task.Schedule(Contracts.AgentSettings.ScheduleFrequency.Daily, 0, TimeSpan.Zero, TimeSpan.Zero);
            }
            else
            {
                task.UnSchedule();
            }
        }
    }
}
