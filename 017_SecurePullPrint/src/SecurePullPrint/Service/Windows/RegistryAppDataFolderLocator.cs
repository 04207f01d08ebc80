/*
 * Builds the PrintScout application-data folder path from a base directory and a leaf folder name,
 * each read from the 32-bit view of HKLM. Each value falls back to its own default when it is
 * missing: the base defaults to an "ElteLix" folder under CommonApplicationData, and the leaf
 * defaults to "PrintScout". Registry problems are logged and not rethrown, so callers always get a
 * path.
 */
using Microsoft.Win32;
using ElteLix.SecurePullPrint.Core;
using System;
using System.IO;

namespace SecurePullPrint.Service.Windows
{
    class RegistryAppDataFolderLocator
    {
        /// <summary>
        /// Compute the PrintScout AppData base path from well known registry keys.
        /// </summary>
        /// <returns>PrintScout AppData leaf path as specified in 32bit registry.</returns>
        internal static string PrintScoutAppDataFolderLocator()
        {
            string componentsBaseAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElteLix");
            string printScoutDefaultAppDataPath = "PrintScout";

            try
            {
                // The 32-bit registry view lets a 64-bit process read the same keys that 32-bit
                // components see.
                using (var hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey regKey = hklm32.OpenSubKey(@"SOFTWARE\ElteLix\InstalledComponents", writable: false))
                    {
                        // If the key is absent, regKey is null, so the null-conditional yields
                        // null and the default base path is kept.
                        object appDataRegValue = regKey?.GetValue("ApplicationDataPath");
                        if (appDataRegValue == null)
                        {
                            Logger.LogError("[PrintScoutAppDataFolderLocator] Cannot read 'ApplicationDataPath' from registry.");
                        }
                        else
                        {
                            // A value that is not a string throws InvalidCastException here, which
                            // the catch below logs.
                            componentsBaseAppDataPath = (string) appDataRegValue;
                        }
                    }

                    using (RegistryKey regKey = hklm32.OpenSubKey(@"SOFTWARE\ElteLix\InstalledComponents\Tracker", writable: false))
                    {
                        object pathLeafNameRegValue = regKey?.GetValue("PathLeafName");
                        if (pathLeafNameRegValue == null)
                        {
                            Logger.LogError("[PrintScoutAppDataFolderLocator] Cannot read 'PathLeafName' from registry.");
                        }
                        else
                        {
                            printScoutDefaultAppDataPath = (string) pathLeafNameRegValue;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // A value already read before the exception is kept, and anything not yet read
                // stays at its default.
                Logger.LogError("[PrintScoutAppDataFolderLocator] Unexpected exception: {0}", x.Message);
            }

            // Trimming stops stray whitespace or a trailing separator from leaking into the
            // combined path, for example " D:\Data\ElteLix\ " becomes "D:\Data\ElteLix", which
            // then gives "D:\Data\ElteLix\PrintScout".
            componentsBaseAppDataPath = componentsBaseAppDataPath.Trim().TrimEnd('\\', '/');
            return Path.Combine(componentsBaseAppDataPath, printScoutDefaultAppDataPath);
        }
    }
}
