// Stand-in for PsLib's registry extensions: typed values of sub keys, and the change event a key's readers wait on.
using System;
using System.Threading;
using Microsoft.Win32;

namespace ElteLix.PsLib
{
    public static class RegistryKeyExtensions
    {
        public static string GetStringValue(this RegistryKey key, string subKey, string name)
        {
            using (var sub = key.OpenSubKey(subKey))
                return sub?.GetValue(name)?.ToString();
        }

        public static int? GetIntValue(this RegistryKey key, string subKey, string name, int? defaultValue = null)
        {
            using (var sub = key.OpenSubKey(subKey))
                return sub?.GetValue(name) is int value ? value : defaultValue;
        }

        public static int? GetIntValue(this RegistryKey key, string name) => key.GetValue(name) is int value ? value : (int?)null;

        public static void SetValue(this RegistryKey key, string subKey, string name, object value)
        {
            using (var sub = key.CreateSubKey(subKey))
                sub.SetValue(name, value);
        }

        public static void SetValue(this RegistryKey key, string subKey, string name, object value, RegistryValueKind kind)
        {
            using (var sub = key.CreateSubKey(subKey))
                sub.SetValue(name, value, kind);
        }

        /// <summary>The machine-wide event that tells the readers of the sub key that it changed.</summary>
        public static ChangeEvent GetChangeEvent(this RegistryKey key, string subKey) =>
            new ChangeEvent("Global\\" + (key.Name + "\\" + subKey).Replace('\\', '_'));

        public sealed class ChangeEvent
        {
            readonly string name;

            internal ChangeEvent(string name) => this.name = name;

            /// <summary>true signals the change, false takes the signal back.</summary>
            public void SetValue(bool changed)
            {
                using (var handle = new EventWaitHandle(false, EventResetMode.ManualReset, name))
                {
                    if (changed) handle.Set();
                    else handle.Reset();
                }
            }
        }
    }
}
