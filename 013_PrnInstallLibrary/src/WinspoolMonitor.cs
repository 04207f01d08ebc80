using System.Runtime.InteropServices;
using ElteLix.SecurePullPrint.Core;

namespace PrnInstallLibrary
{
    /// <summary>
    /// Adds x64 print monitors through the spooler API (winspool.drv).
    /// </summary>
    public class WinspoolMonitor
    {
        [DllImport("winspool.drv", EntryPoint = "AddMonitorW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool AddMonitor(string pName, int level, ref MONITOR_INFO_2 pMonitors);

        /// <summary>
        /// Adds a monitor whose .dll is in the system folder.
        /// </summary>
        public static void Add(string monitorName, string monitorDll)
        {
            Logger.Log($"[{nameof(WinspoolMonitor)}.{nameof(Add)}] Add print monitor '{monitorName}' ({monitorDll})");
            var info = new MONITOR_INFO_2 { pName = monitorName, pEnvironment = Constants.Windows_x64, pDllName = monitorDll };
            Helper.EnsureTrue(AddMonitor(null, 2, ref info));
        }
    }
}
