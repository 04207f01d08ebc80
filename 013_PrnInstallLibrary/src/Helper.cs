using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ElteLix.SecurePullPrint.Core;

namespace PrnInstallLibrary
{
    /// <summary>
    /// File, archive, registry and error-code helpers shared by the installer classes.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The library installs x64 drivers (v3 and v4) through the Windows spooler, which needs 64-bit Windows 8 or later.
        /// </summary>
        public static void SupportedOsCheck(bool throwIfNotSupported)
        {
            if (OperatingSystem.IsWindowsVersionAtLeast(6, 2) && Environment.Is64BitOperatingSystem) return;
            var message = $"[{nameof(Helper)}.{nameof(SupportedOsCheck)}] Unsupported operating system '{RuntimeInformation.OSDescription}' ({RuntimeInformation.OSArchitecture})";
            if (throwIfNotSupported) throw new PlatformNotSupportedException(message);
            Logger.LogError(message);
        }

        /// <summary>
        /// Extracts a zip archive into a new temporary folder and returns that folder.
        /// </summary>
        public static string Unzip(string zipPath)
        {
            var folder = GetTempFileName();
            ZipFile.ExtractToDirectory(zipPath, folder);
            return folder;
        }

        public static void RunActionNoThrow(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"[{nameof(Helper)}.{nameof(RunActionNoThrow)}] Exception ignored");
            }
        }

        public static string SanitizeFileName(string fileName)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();
            return new string(fileName.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// A unique path in the temp folder that does not exist yet (used for new files and new folders).
        /// </summary>
        public static string GetTempFileName()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        /// <summary>
        /// Copies a file into a folder, keeping its name; a driver field that names no file is skipped.
        /// </summary>
        public static void CopyFile(string srcFilePath, string dstFolder)
        {
            if (string.IsNullOrEmpty(srcFilePath)) return;
            Directory.CreateDirectory(dstFolder);
            File.Copy(srcFilePath, Path.Combine(dstFolder, Path.GetFileName(srcFilePath)), true);
        }

        public static void CopyFolderContents(string srcFolder, string dstFolder)
        {
            Directory.CreateDirectory(dstFolder);
            foreach (var file in Directory.GetFiles(srcFolder))
            {
                File.Copy(file, Path.Combine(dstFolder, Path.GetFileName(file)), true);
            }
            foreach (var folder in Directory.GetDirectories(srcFolder))
            {
                CopyFolderContents(folder, Path.Combine(dstFolder, Path.GetFileName(folder)));
            }
        }

        /// <summary>
        /// For APIs that return a Win32 error code (ERROR_SUCCESS is 0).
        /// </summary>
        public static void EnsureSuccess(int result)
        {
            if (result != 0) throw new Win32Exception(result);
        }

        /// <summary>
        /// For APIs that return a nonzero value on success and set the last error otherwise.
        /// </summary>
        public static void EnsureNonZero(int result)
        {
            if (result == 0) throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        public static void EnsureTrue(bool result)
        {
            if (!result) throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>A winspool enumeration asked for its entries into the given buffer.</summary>
        internal delegate bool SpoolerEnumeration(IntPtr buffer, int bufferSize, out int needed, out int returned);

        /// <summary>
        /// Asks a winspool enumeration for the buffer size it needs, then for its entries, and maps each entry while the
        /// buffer, which the entries' pointers refer to, lives.
        /// </summary>
        internal static List<TResult> EnumSpooler<TEntry, TResult>(SpoolerEnumeration enumerate, Func<TEntry, TResult> map)
        {
            enumerate(IntPtr.Zero, 0, out var needed, out _);
            var result = new List<TResult>();
            if (needed == 0) return result;
            var buffer = Marshal.AllocHGlobal(needed);
            try
            {
                EnsureTrue(enumerate(buffer, needed, out needed, out var returned));
                var size = Marshal.SizeOf<TEntry>();
                for (var i = 0; i < returned; i++)
                {
                    result.Add(map(Marshal.PtrToStructure<TEntry>(buffer + i * size)));
                }
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Saves each existing key (with its subkeys) of the hive; the result maps the key path to the saved key file.
        /// </summary>
        public static IDictionary<string, byte[]> ExportRegistry(RegistryHive hive, IEnumerable<string> keyPaths)
        {
            var result = new Dictionary<string, byte[]>();
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            foreach (var keyPath in keyPaths)
            {
                using (var key = baseKey.OpenSubKey(keyPath))
                {
                    if (key == null) continue;
                }
                var filePath = GetTempFileName();
                try
                {
                    WinspoolReg.Save(hive, keyPath, filePath);
                    result[keyPath] = File.ReadAllBytes(filePath);
                }
                finally
                {
                    RunActionNoThrow(() => File.Delete(filePath));
                }
            }
            return result;
        }

        /// <summary>
        /// Restores keys saved by <see cref="ExportRegistry"/>, creating each key first.
        /// </summary>
        public static void ImportRegistry(RegistryHive hive, IDictionary<string, byte[]> keys)
        {
            if (keys == null) return;
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            foreach (var key in keys)
            {
                baseKey.CreateSubKey(key.Key)?.Dispose();
                var filePath = GetTempFileName();
                try
                {
                    File.WriteAllBytes(filePath, key.Value);
                    WinspoolReg.Restore(hive, key.Key, filePath);
                }
                finally
                {
                    RunActionNoThrow(() => File.Delete(filePath));
                }
            }
        }
    }
}
