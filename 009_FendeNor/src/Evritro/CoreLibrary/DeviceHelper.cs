/*
 * Reads two per-printer settings from the local machine's Windows print registry: the OutputDevice
 * value from the printer's key and OutputFormat from its PrinterDriverData subkey.
 */
using Microsoft.Win32;

namespace Evritro.CoreLibrary
{
    public static class DeviceHelper
    {
        public static string GetOutputDevice(string printerName)
        {
            string registryPath = $@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\Printers\{printerName}";

            using (var registryKey = Registry.LocalMachine.OpenSubKey(registryPath, false))
            {
                // The key is opened read-only, and a missing key or value yields null rather than
                // an exception.
                return registryKey?.GetValue("OutputDevice")?.ToString();
            }
        }

        public static string GetOutputFormat(string printerName)
        {
            string registryPath = $@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\Printers\{printerName}\PrinterDriverData";

            using (var registryKey = Registry.LocalMachine.OpenSubKey(registryPath, false))
            {
                return registryKey?.GetValue("OutputFormat")?.ToString();
            }
        }
    }
}
