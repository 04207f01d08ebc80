using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using ElteLix.SecurePullPrint.Core;

namespace PrnInstallLibrary
{
    /// <summary>
    /// Per-user printing preferences of a queue, kept by Windows in each user's hive under Printers\&lt;kind&gt;
    /// (DevModePerUser, DevModes2) as a binary value named after the queue.
    /// </summary>
    public static class UserPreferences
    {
        private static readonly string[] PreferenceKeys = { "DevModePerUser", "DevModes2" };

        public static byte[] ReadFromRegistry(string valueName, string userSid, string queueName)
        {
            using var users = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64);
            using var key = users.OpenSubKey($@"{userSid}\Printers\{valueName}");
            return key?.GetValue(queueName) as byte[];
        }

        /// <summary>
        /// Writes the preferences for every user whose hive is loaded; nothing is written when there are none.
        /// </summary>
        public static void WriteToRegistry(string valueName, string queueName, byte[] value)
        {
            if (value == null) return;
            using var users = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64);
            foreach (var sid in UserSids(users))
            {
                using var key = users.CreateSubKey($@"{sid}\Printers\{valueName}");
                key.SetValue(queueName, value, RegistryValueKind.Binary);
            }
        }

        public static void Clear(string queueName)
        {
            Logger.Log($"[{nameof(UserPreferences)}.{nameof(Clear)}] Clear user preferences of queue '{queueName}'");
            using var users = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64);
            foreach (var sid in UserSids(users))
            {
                foreach (var preferenceKey in PreferenceKeys)
                {
                    using var key = users.OpenSubKey($@"{sid}\Printers\{preferenceKey}", true);
                    key?.DeleteValue(queueName, false);
                }
            }
        }

        /// <summary>
        /// SIDs of the loaded user hives (S-1-5-21-...), without their _Classes hives.
        /// </summary>
        internal static IEnumerable<string> UserSids(RegistryKey users)
        {
            return users.GetSubKeyNames().Where(name => name.StartsWith("S-1-5-21-") && !name.EndsWith("_Classes")).ToArray();
        }
    }
}
