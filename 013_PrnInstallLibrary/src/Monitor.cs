/*
 * Reads the print monitors registered under the local machine's Print\Monitors registry key,
 * pairing each subkey name with its Driver string value.
 */
using System.Linq;
using System.Collections.Generic;
using Microsoft.Win32;

namespace PrnInstallLibrary
{
    public class Monitor
    {
        public string? Name;
        public string? Driver;

        public static IEnumerable<Monitor?> ListMonitors()
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors");
            // ToArray runs before the key is disposed; a missing Monitors key gives null, not an
            // empty list.
            return key?.GetSubKeyNames().Select(subKeyName => new Monitor { Name = subKeyName, Driver = ReadSubKeyValue(key, subKeyName, "Driver") }).ToArray();
        }

        private static string? ReadSubKeyValue(RegistryKey key, string subKeyName, string subKeyValueName)
        {
            using var subKey = key.OpenSubKey(subKeyName);
            return subKey?.GetValue(subKeyValueName) as string;
        }
    }
}
