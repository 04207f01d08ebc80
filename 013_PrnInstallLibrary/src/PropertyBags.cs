using System.Linq;
using Microsoft.Win32;
using ElteLix.SecurePullPrint.Core;

namespace PrnInstallLibrary
{
    /// <summary>
    /// Per-user settings of a v4 driver (its user property bag), carried as a saved registry key
    /// (HKU\&lt;sid&gt;\Printers\PropertyBags\&lt;driver&gt;).
    /// </summary>
    public static class PropertyBags
    {
        public static byte[] ReadFromRegistry(string userSid, string driverName)
        {
            return Helper.ExportRegistry(RegistryHive.Users, new[] { KeyPath(userSid, driverName) }).Values.FirstOrDefault();
        }

        /// <summary>
        /// Restores the settings for every user whose hive is loaded; nothing is written when there are none.
        /// </summary>
        public static void WriteToRegistry(string driverName, byte[] value)
        {
            if (value == null) return;
            Logger.Log($"[{nameof(PropertyBags)}.{nameof(WriteToRegistry)}] Write property bags of driver '{driverName}' for all users");
            using var users = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64);
            foreach (var sid in UserPreferences.UserSids(users))
            {
                Helper.ImportRegistry(RegistryHive.Users, new System.Collections.Generic.Dictionary<string, byte[]> { [KeyPath(sid, driverName)] = value });
            }
        }

        private static string KeyPath(string userSid, string driverName) => $@"{userSid}\Printers\PropertyBags\{driverName}";
    }
}
