/*
 * Supplies the PJL extraction settings from values under one HKLM key, read through the 32-bit
 * registry view. Each property opens the base key and the subkey afresh and disposes both, so a
 * change in the registry is seen on the next read without a restart.
 */
using Microsoft.Win32;

namespace ElteLix.PrintScout.Common
{
    public class PjlContentExtractorSettings : IPjlContentExtractorSettings
    {
        // This would be 'SOFTWARE' on 32-bit windows. On 64-bit windows, this will
        // default to 'SOFTWARE\WOW6432Node'
        private const string UserfromJobDataKeyName = @"SOFTWARE\ElteLix\PrintAgent\PrintTracker\ExtractFromJobData";

        public bool Enabled
        {
            get
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = hklm?.OpenSubKey(UserfromJobDataKeyName))
                {
                    // A missing key or value counts as 0, so only a stored integer 1 enables
                    // extraction. A value stored as a type other than int makes the cast throw.
                    return (int)(key?.GetValue("Enabled") ?? 0) == 1;
                }
            }
        }

        public string MatchUserRegex
        {
            get
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = hklm?.OpenSubKey(UserfromJobDataKeyName))
                {
                    // Returns null when the key or value is missing, and the extractor takes null
                    // as a request for its default pattern.
                    return (string)key?.GetValue("UserRegex");
                }
            }
        }

        public string MatchJobNameRegex
        {
            get
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = hklm?.OpenSubKey(UserfromJobDataKeyName))
                {
                    return (string)key?.GetValue("JobNameRegex");
                }
            }
        }

        public string MatchOverrideJobNameRegex
        {
            get
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = hklm?.OpenSubKey(UserfromJobDataKeyName))
                {
                    return (string)key?.GetValue("OverrideJobNameRegex");
                }
            }
        }
    }
}
