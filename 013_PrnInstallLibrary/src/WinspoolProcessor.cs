using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using ElteLix.SecurePullPrint.Core;

namespace PrnInstallLibrary
{
    // Required for EnumPrintProcessors API.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PRINTPROCESSOR_INFO_1
    {
        public string pName;
    }

    /// <summary>
    /// Lists and adds x64 print processors through the spooler API (winspool.drv).
    /// </summary>
    public class WinspoolProcessor
    {
        #region DLLImports

        [DllImport("winspool.drv", EntryPoint = "EnumPrintProcessorsW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool EnumPrintProcessors(string pName, string pEnvironment, int level, IntPtr pPrintProcessorInfo, int cbBuf, out int pcbNeeded, out int pcReturned);

        [DllImport("winspool.drv", EntryPoint = "AddPrintProcessorW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool AddPrintProcessor(string pName, string pEnvironment, string pPathName, string pPrintProcessorName);

        [DllImport("winspool.drv", EntryPoint = "GetPrintProcessorDirectoryW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool GetPrintProcessorDirectory(string pName, string pEnvironment, int level, StringBuilder pPrintProcessorInfo, int cbBuf, out int pcbNeeded);

        private const int MAX_PATH = 260;
        #endregion

        public static IEnumerable<PRINTPROCESSOR_INFO_1> Enum() =>
            Helper.EnumSpooler((IntPtr buffer, int size, out int needed, out int returned) =>
                EnumPrintProcessors(null, Constants.Windows_x64, 1, buffer, size, out needed, out returned), (PRINTPROCESSOR_INFO_1 info) => info);

        /// <summary>
        /// Adds a print processor whose files have been copied to the print processor directory; the processor is its
        /// .dll file.
        /// </summary>
        public static void Add(string printProcessorName, string[] printProcessorFiles)
        {
            var dll = printProcessorFiles.Select(Path.GetFileName).FirstOrDefault(f => f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                ?? throw new Exception($"[{nameof(WinspoolProcessor)}.{nameof(Add)}] No .dll among the files of print processor '{printProcessorName}'");
            Logger.Log($"[{nameof(WinspoolProcessor)}.{nameof(Add)}] Add print processor '{printProcessorName}' ({dll})");
            Helper.EnsureTrue(AddPrintProcessor(null, Constants.Windows_x64, dll, printProcessorName));
        }

        public static string GetPrintProcessorDirectory()
        {
            var directory = new StringBuilder(MAX_PATH);
            Helper.EnsureTrue(GetPrintProcessorDirectory(null, Constants.Windows_x64, 1, directory, directory.Capacity * 2, out _));
            return directory.ToString();
        }

        /// <summary>
        /// Full paths of the installed print processor's files (its registered .dll); none when it has no file of its own.
        /// </summary>
        public static string[] GetPrintProcessorFiles(string printProcessorName)
        {
            if (string.IsNullOrEmpty(printProcessorName)) return new string[0];
            using var key = Registry.LocalMachine.OpenSubKey($@"SYSTEM\CurrentControlSet\Control\Print\Environments\{Constants.Windows_x64}\Print Processors\{printProcessorName}");
            if (!(key?.GetValue("Driver") is string dll)) return new string[0];
            var path = Path.Combine(GetPrintProcessorDirectory(), dll);
            return File.Exists(path) ? new[] { path } : new string[0];
        }
    }
}
