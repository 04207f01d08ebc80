// Stand-in for ElteLix.Library's RegistryOperations: reads and writes values under HKEY_LOCAL_MACHINE through the Windows registry.
using System;
using Microsoft.Win32;

namespace ElteLix.Library
{
    public static class RegistryOperations
    {
        /// <summary>The value <paramref name="valueName"/> of HKLM\<paramref name="keyPath"/>, or the default when it is missing.</summary>
        public static object ReadRegistryValue(string keyPath, string valueName, object defaultValue = null)
        {
            // A system without a registry has no values: every one is missing.
            if (!OperatingSystem.IsWindows())
                return defaultValue;
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key?.GetValue(valueName, defaultValue) ?? defaultValue;
            }
        }

        /// <summary>The value <paramref name="valueName"/> of HKLM\<paramref name="keyPath"/>\<paramref name="subKey"/>, or the default when it is missing.</summary>
        public static object ReadRegistryValue(string keyPath, string subKey, string valueName, object defaultValue)
        {
            return ReadRegistryValue(keyPath + "\\" + subKey, valueName, defaultValue);
        }

        /// <summary>Reads a DWORD value; false (and 0) when it is missing or not a number.</summary>
        public static bool ReadDWordRegistryValue(string keyPath, string valueName, out int value)
        {
            var raw = ReadRegistryValue(keyPath, valueName);
            if (raw is int number)
            {
                value = number;
                return true;
            }
            value = 0;
            return raw != null && int.TryParse(raw.ToString(), out value);
        }

        /// <summary>Creates HKLM\<paramref name="keyPath"/> if needed and sets the value (an int is stored as a DWORD); false when that fails.</summary>
        public static bool WriteRegistryKey(string keyPath, string valueName, object value)
        {
            if (!OperatingSystem.IsWindows())
                return false;
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    key.SetValue(valueName, value ?? string.Empty);
                }
                return true;
            }
            catch (Exception exception) when (exception is UnauthorizedAccessException || exception is System.Security.SecurityException || exception is System.IO.IOException)
            {
                Log.ReportError("[RegistryOperations.WriteRegistryKey] Unable to write {0}\\{1}: {2}", keyPath, valueName, exception.Message);
                return false;
            }
        }

        public static bool WriteRegistryKey(string keyPath, string subKey, string valueName, object value)
        {
            return WriteRegistryKey(keyPath + "\\" + subKey, valueName, value);
        }

        public static bool WriteDWordRegistryKey(string keyPath, string valueName, int value)
        {
            return WriteRegistryKey(keyPath, valueName, value);
        }

        public static bool WriteStringRegistryKey(string keyPath, string valueName, string value)
        {
            return WriteRegistryKey(keyPath, valueName, value ?? string.Empty);
        }

        /// <summary>Deletes the value if it is there.</summary>
        public static void RemoveKeyValue(string keyPath, string valueName)
        {
            if (!OperatingSystem.IsWindows())
                return;
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath, true))
            {
                key?.DeleteValue(valueName, false);
            }
        }
    }
}
