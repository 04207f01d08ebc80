using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ElteLix.SecurePullPrint.Core;

namespace PrnInstallLibrary
{
    /// <summary>
    /// Lists and installs x64 printer drivers through the spooler API (winspool.drv).
    /// </summary>
    public class WinspoolDriver
    {
        #region DLLImports

        [DllImport("winspool.drv", EntryPoint = "EnumPrinterDriversW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool EnumPrinterDrivers(string pName, string pEnvironment, int level, IntPtr pDriverInfo, int cbBuf, out int pcbNeeded, out int pcReturned);

        [DllImport("winspool.drv", EntryPoint = "AddPrinterDriverExW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool AddPrinterDriverEx(string pName, int level, ref DRIVER_INFO_8 pDriverInfo, int dwFileCopyFlags);

        [DllImport("winspool.drv", EntryPoint = "GetPrinterDriverDirectoryW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool GetPrinterDriverDirectory(string pName, string pEnvironment, int level, StringBuilder pDriverDirectory, int cbBuf, out int pcbNeeded);

        [DllImport("winspool.drv", EntryPoint = "UploadPrinterDriverPackageW", CharSet = CharSet.Unicode)]
        static extern int UploadPrinterDriverPackage(string pszServer, string pszInfPath, string pszEnvironment, int dwFlags, IntPtr hwnd, StringBuilder pszDestInfPath, ref int pcchDestInfPath);

        [DllImport("winspool.drv", EntryPoint = "InstallPrinterDriverFromPackageW", CharSet = CharSet.Unicode)]
        static extern int InstallPrinterDriverFromPackage(string pszServer, string pszInfPath, string pszDriverName, string pszEnvironment, int dwFlags);

        private const int APD_COPY_NEW_FILES = 0x00000008;
        private const int UPDP_SILENT_UPLOAD = 0x00000001;
        private const int UPDP_UPLOAD_ALWAYS = 0x00000002;
        private const int MAX_PATH = 260;
        #endregion

        /// <summary>
        /// The installed x64 drivers.
        /// </summary>
        public static IEnumerable<Driver> Enum()
        {
            return EnumDriverInfo8(Driver.Create);
        }

        public static bool IsDriverInstalled(string driverName, long driverVersion)
        {
            return EnumDriverInfo8(di => di).Any(di => di.pName == driverName && di.dwlDriverVersion == driverVersion);
        }

        /// <summary>
        /// Installs a v3 driver whose files have been copied to the printer driver directory.
        /// </summary>
        public static void AddPrinterDriver(Driver driver)
        {
            Logger.Log($"[{nameof(WinspoolDriver)}.{nameof(AddPrinterDriver)}] Add printer driver '{driver.Name}'");
            var driverFolder = GetPrinterDriverDirectory();
            string InDriverFolder(string file) => string.IsNullOrEmpty(file) ? null : Path.Combine(driverFolder, Path.GetFileName(file));

            var info = driver.DriverInfo8;
            info.pEnvironment = Constants.Windows_x64;
            info.pDriverPath = InDriverFolder(info.pDriverPath);
            info.pDataFile = InDriverFolder(info.pDataFile);
            info.pConfigFile = InDriverFolder(info.pConfigFile);
            info.pHelpFile = InDriverFolder(info.pHelpFile);
            info.pszInfPath = InDriverFolder(info.pszInfPath);
            var multiStrings = new List<IntPtr>();
            try
            {
                info.pDependentFiles = AllocMultiString(driver.DependentFiles?.Select(InDriverFolder), multiStrings);
                info.pszzPreviousNames = AllocMultiString(driver.PreviousNames, multiStrings);
                info.pszzCoreDriverDependencies = AllocMultiString(driver.CoreDriverDependencies, multiStrings);
                Helper.EnsureTrue(AddPrinterDriverEx(null, 8, ref info, APD_COPY_NEW_FILES));
            }
            finally
            {
                multiStrings.ForEach(Marshal.FreeHGlobal);
            }
        }

        /// <summary>
        /// Uploads a v4 driver package (its .inf) to the driver store and installs the named driver from it.
        /// </summary>
        public static void UploadAndInstallPrinterDriverPackage(string driverName, string infPath)
        {
            Logger.Log($"[{nameof(WinspoolDriver)}.{nameof(UploadAndInstallPrinterDriverPackage)}] Upload '{infPath}' and install driver '{driverName}'");
            var destInfPathLength = MAX_PATH;
            var destInfPath = new StringBuilder(destInfPathLength);
            Marshal.ThrowExceptionForHR(UploadPrinterDriverPackage(null, infPath, Constants.Windows_x64, UPDP_SILENT_UPLOAD | UPDP_UPLOAD_ALWAYS, IntPtr.Zero, destInfPath, ref destInfPathLength));
            Marshal.ThrowExceptionForHR(InstallPrinterDriverFromPackage(null, destInfPath.ToString(), driverName, Constants.Windows_x64, 0));
        }

        public static string GetPrinterDriverDirectory()
        {
            var directory = new StringBuilder(MAX_PATH);
            Helper.EnsureTrue(GetPrinterDriverDirectory(null, Constants.Windows_x64, 1, directory, directory.Capacity * 2, out _));
            return directory.ToString();
        }

        /// <summary>
        /// Reads a list of null-terminated strings that ends with an empty string.
        /// </summary>
        public static string[] ReadMultiString(IntPtr multiString)
        {
            var result = new List<string>();
            if (multiString == IntPtr.Zero) return result.ToArray();
            while (true)
            {
                var item = Marshal.PtrToStringUni(multiString);
                if (string.IsNullOrEmpty(item)) break;
                result.Add(item);
                multiString += (item.Length + 1) * 2;
            }
            return result.ToArray();
        }

        private static IntPtr AllocMultiString(IEnumerable<string> items, List<IntPtr> allocated)
        {
            var list = items?.Where(i => !string.IsNullOrEmpty(i)).ToArray();
            if (list == null || list.Length == 0) return IntPtr.Zero;
            var pointer = Marshal.StringToHGlobalUni(string.Join("\0", list) + "\0");
            allocated.Add(pointer);
            return pointer;
        }

        /// <summary>
        /// Maps every installed x64 driver (DRIVER_INFO_8) while the spooler buffer, which its pointers refer to, lives.
        /// </summary>
        private static List<T> EnumDriverInfo8<T>(Func<DRIVER_INFO_8, T> map) =>
            Helper.EnumSpooler((IntPtr buffer, int size, out int needed, out int returned) =>
                EnumPrinterDrivers(null, Constants.Windows_x64, 8, buffer, size, out needed, out returned), map);
    }
}
