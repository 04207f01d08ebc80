// Stand-in for ElteLix.SecurePullPrint.Core.Utilities (maker's library, not in the repository).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>Operating-system checks and file helpers.</summary>
    public static class Utilities
    {
        public static bool IsWindowsOnArm64 =>
            OperatingSystem.IsWindows() && RuntimeInformation.OSArchitecture == Architecture.Arm64;

        /// <summary>Windows 11 is Windows 10.0 from build 22000.</summary>
        public static bool IsWin11 => OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000);

        /// <summary>Windows 11 24H2 is build 26100.</summary>
        public static bool IsWin11_24H2OrHigher => OperatingSystem.IsWindowsVersionAtLeast(10, 0, 26100);

        public static bool IsWindows64Bit => OperatingSystem.IsWindows() && Environment.Is64BitOperatingSystem;

        /// <summary>Deletes a directory and its content; with dontThrow a failure is logged instead.</summary>
        public static void DeleteDirectory(string path, bool dontThrow)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception x) when (dontThrow)
            {
                Logger.LogError($"[Utilities.DeleteDirectory] '{path}': {x.Message}");
            }
        }
    }
}
