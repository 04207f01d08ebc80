/*
 * Reads the printer drivers installed on the machine, exports one into a zip package and installs
 * a driver back from an unpacked package. Drivers come from WinspoolDriver.Enum, then pass a name
 * blacklist and a support check. Create turns each native DRIVER_INFO_8 into a Driver and records
 * its file lists, its monitor file and, for v4 drivers with a printer extension, extra folders and
 * registry keys. Export puts V3 files flat, V4 driver-store files under "v4" and extension folders
 * under "additional-files", adds a JSON manifest of the JsonProperty members and zips it all.
 * Import reads that same layout back, so both sides must agree on it.
 */
using Newtonsoft.Json;
using Evritro.Mps.SecurePullPrint.Interfaces;
using ElteLix.SecurePullPrint.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace PrnInstallLibrary
{
    /// <summary>
    /// The blacklist is rebuilt on every call, so edits to the JSON file take effect the next time
    /// drivers are listed.
    /// </summary>
    static class EnumerableExtension
    {
        /// <summary>
        /// Filter drivers that are in Black List
        /// </summary>
        internal static IEnumerable<Driver> FilterBlackListedDrivers(this IEnumerable<Driver> input)
        {
            // Default driver black list
            var driverBlackList = new string[]
            {
                "Microsoft enhanced Point and Print compatibility driver",
                "Microsoft IPP Class Driver",
                "Microsoft OpenXPS Class Driver 2",
                "Microsoft Print To PDF",
                "Microsoft PWG Raster Class Driver",
                "Microsoft Shared Fax Driver",
                "Microsoft Software Printer Driver",
                "Microsoft XPS Document Writer v4",
                "Remote Desktop Easy Print",
                "Evritro IPP FendeNor Driver",
                "PDFCreator",
                "PDF Architect 9 Driver",
            };
            // Load driver black list file
            try
            {
                // A file in the spooler app data folder replaces the built-in list completely
                // rather than adding to it; when no file exists, the built-in list is written
                // there so it can be edited.
                var filePath = Path.Combine(CoreConfiguration.SpoolerServiceAppDataFolder, "DriverNotSupportedList.json");
                if (File.Exists(filePath))
                {
                    driverBlackList = JsonConvert.DeserializeObject<string[]>(File.ReadAllText(filePath));
                }
                else
                {
                    File.WriteAllText(filePath, JsonConvert.SerializeObject(driverBlackList, Formatting.Indented));
                }
            }
            catch (Exception ex)
            {
                // Any read, parse or write failure is only logged, and filtering goes on with the
                // list as it stood at that point.
                Logger.LogError($"[Driver.FilterBlackListedDrivers] {ex}");
            }
            // Names are compared with default string equality, so matching is exact and
            // case-sensitive; the filter is deferred until the result is enumerated.
            return input.Where(x => !driverBlackList.Contains(x.Name));
        }
    }

    public class Driver : Packable
    {
        /// <summary>
        /// Written into the manifest; a Driver built by Create carries 1.0.0.
        /// </summary>
        [JsonProperty]
        internal Version ManifestVersion { get; private set; } = new Version(1, 0, 0);

        [JsonProperty]
        internal string MonitorDriverPath { get; set; }
        [JsonProperty]
        internal string[] DependentFiles { get; set; }
        [JsonProperty]
        internal string[] PreviousNames { get; set; }
        [JsonProperty]
        internal string[] CoreDriverDependencies { get; set; }
        [JsonProperty]
        internal string[] PrintProcessorFiles { get; set; }
        /// <summary>
        /// The native driver record; Version, Type and most file paths used on import and export
        /// are read from it, so it must be set before those members are used.
        /// </summary>
        [JsonProperty]
        internal DRIVER_INFO_8 DriverInfo8 { get; set; }
        /// <summary>
        /// Filled only for v4 drivers that have printer extension operations and null otherwise,
        /// which HasAllAdditionalFolders treats as complete.
        /// </summary>
        [JsonProperty]
        internal IEnumerable<string> AdditionalFolders { get; set; }
        /// <summary>
        /// Registry data captured along with the extension folders and replayed on import; null for
        /// drivers without extension operations.
        /// </summary>
        [JsonProperty]
        internal IDictionary<string, byte[]> AdditionalRegistryKeys { get; set; }

        /// <summary>
        /// Shown as four dot-separated 16-bit parts decoded from the packed 64-bit driver version.
        /// </summary>
        public string Version { get { return DecodeDriverVersion(DriverInfo8.dwlDriverVersion); } }

        public DriverType Type
        {
            get
            {
                // cVersion 3 and 4 map to V3 and V4; any other value is Unknown, which
                // IsSupportedDriver rejects and Import handles like V3.
                switch (DriverInfo8.cVersion)
                {
                    case 3:
                        return DriverType.V3;
                    case 4:
                        return DriverType.V4;
                    default:
                        return DriverType.Unknown;
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }

        internal static IEnumerable<DriverInfo> ListDrivers()
        {
            // OS and Processor are fixed strings, not values read from the driver record.
            return GetDrivers().Select(d => new DriverInfo
            {
                Name = d.Name,
                Version = d.Version,
                Manufacturer = d.DriverInfo8.pszMfgName,
                OS = "Windows",
                Processor = "x64",
                Type = d.Type.ToString(),
            });
        }

        public static IEnumerable<Driver> GetDrivers()
        {
            // Blacklisted names are dropped before the support check, so a blacklisted v4 driver
            // is never checked for missing folders.
            return WinspoolDriver.Enum().FilterBlackListedDrivers().Where(x => x.IsSupportedDriver());
        }
        internal void Import(string driverPackageUnzippedPath)
        {
            // Only V4 goes through the driver package path; V3 and Unknown both restore files and
            // add the driver directly.
            if (Type == DriverType.V4)
            {
                ImportV4Driver(driverPackageUnzippedPath);
            }
            else
            {
                ImportV3Driver(driverPackageUnzippedPath);
            }
        }

        internal void Export(string packagePath)
        {
            Logger.Log($"[Driver.Export] Export Driver '{Name}'");
            // Everything is staged in a fresh temp folder, so the zip holds exactly the package
            // layout and nothing else.
            var tempPath = Helper.GetTempFileName();
            Directory.CreateDirectory(tempPath);
            if (Type == DriverType.V4)
                ExportV4Files(tempPath);
            else
                ExportV3Files(tempPath);
            // The manifest sits at the package root, next to the copied files and folders.
            File.WriteAllText(Path.Combine(tempPath, Constants.DriverPackageManifestName), Serialize());
            // ZipFile.CreateFromDirectory fails when packagePath already exists, so the caller
            // must pass a path that is not yet in use.
            ZipFile.CreateFromDirectory(tempPath, packagePath);
            // The staging folder is removed only after the zip has been written.
            DeleteFolder(tempPath);
        }

        internal bool IsSupportedDriver()
        {
            switch (Type)
            {
                case DriverType.V3:
                    return true;
                case DriverType.V4:
                    // A v4 driver counts as supported only when every extension folder recorded
                    // for it is present on disk.
                    return HasAllAdditionalFolders();
            }
            return false;
        }

        private bool HasAllAdditionalFolders()
        {
            // A null or empty folder list passes, since All is true for an empty sequence.
            if (AdditionalFolders == null || AdditionalFolders.All(Directory.Exists))
            {
                return true;
            }
            Logger.Log($"[Driver.HasAllAdditionalFolders] Faulty driver {Name} - not all additional folders are installed. Re-install print extension UI.");
            return false;
        }
        private void ExportV4Files(string tempPath)
        {
            // The "v4" subfolder name must match the one ImportV4Driver builds the INF path from.
            CopyV4Files(Path.Combine(tempPath, "v4"));
            var driverSpecificOperations = DriverSpecificOperations.For(Name);
            // Drivers without printer extension operations export no additional folders.
            driverSpecificOperations?.ExportAdditionalFolders(tempPath, AdditionalFolders);
        }

        /// <param name="from">Driver files path</param>
        private void ImportV3Driver(string from)
        {
            Logger.Log($"[Driver.ImportV3Driver] Import driver '{Name}'");
            // The same name with the same packed version means there is nothing to do; a different
            // version goes on to copy files and add the driver again.
            if (WinspoolDriver.IsDriverInstalled(Name, DriverInfo8.dwlDriverVersion))
            {
                Logger.Log($"[PrnInstaller.ImportV3Driver] Driver {Name} with the same version {Version} is already installed. Not installing.");
                return;
            }
            // Files are restored first because the processor, monitor and driver registrations
            // below refer to files that must already be in the spooler folders.
            RestoreFiles(from);
            // Processor and monitor failures are logged and ignored so the driver itself can still
            // be added; a failure in AddPrinterDriver is not caught and reaches the caller.
            try
            {
                InstallPrintProcessor();
            }
            catch (Exception e)
            {
                Logger.Log($"[{nameof(Driver)}.{nameof(ImportV3Driver)}] Exception occurred when install print processor '{DriverInfo8.pszPrintProcessor}'.Exception ignored. Exception was: {e}");
            }
            try
            {
                InstallPrintMonitor();
            }
            catch (Exception e)
            {
                Logger.Log($"[{nameof(Driver)}.{nameof(ImportV3Driver)}] Exception occurred when install print monitor '{DriverInfo8.pMonitorName}'. Exception ignored. Exception was: {e}");
            }
            WinspoolDriver.AddPrinterDriver(this);
            Logger.Log($"[Driver.ImportV3Driver] Import driver '{Name}' completed");
        }

        private void ImportV4Driver(string from)
        {
            Logger.Log($"[Driver.ImportV4Driver] Import driver '{Name}'");
            if (!WinspoolDriver.IsDriverInstalled(Name, DriverInfo8.dwlDriverVersion))
            {
                Logger.Log($"[Driver.ImportV4Driver] Install driver '{Name}'");
                // The INF is looked up by its file name inside the package's "v4" folder, where
                // CopyV4Files put the driver store folder contents.
                WinspoolDriver.UploadAndInstallPrinterDriverPackage(Name, Path.Combine(from, "v4", Path.GetFileName(DriverInfo8.pszInfPath)));
            }
            // This runs even when the driver package was already installed, so a driver with
            // missing extension folders gets them restored.
            if (!HasAllAdditionalFolders())
            {
                InstallV4AdditionalFiles(from);
            }

            Logger.Log($"[Driver.ImportV4Driver] Import driver '{Name}' completed");
        }

        private void InstallV4AdditionalFiles(string from)
        {
            // For reads the driver's Version-4 registry entry, so it only finds operations once
            // the driver package is installed, which ImportV4Driver does first.
            var driverSpecificOperations = DriverSpecificOperations.For(Name);

            if (driverSpecificOperations == null)
            {
                return;
            }

            Logger.Log($"[Driver.ImportV4Driver] Import additional folder and register keys");

            // Folders are copied before the registry data is imported.
            driverSpecificOperations.ImportAdditionalFolders(from, AdditionalFolders);
            driverSpecificOperations.ImportAdditionalRegistryKeys(AdditionalRegistryKeys);
        }

        internal static Driver Create(DRIVER_INFO_8 di)
        {
            // Native multi-string fields become arrays; MonitorDriverPath is the driver file of
            // the installed monitor whose name matches pMonitorName, or null when none does.
            Driver driver = new Driver
            {
                DriverInfo8 = di,
                Name = di.pName,
                DependentFiles = WinspoolDriver.ReadMultiString(di.pDependentFiles),
                PreviousNames = WinspoolDriver.ReadMultiString(di.pszzPreviousNames),
                CoreDriverDependencies = WinspoolDriver.ReadMultiString(di.pszzCoreDriverDependencies),
                PrintProcessorFiles = WinspoolProcessor.GetPrintProcessorFiles(di.pszPrintProcessor),
                MonitorDriverPath = Monitor.ListMonitors().FirstOrDefault(m => m.Name == di.pMonitorName)?.Driver,
            };

            // Extension folders and registry keys are captured only for v4 drivers whose registry
            // entry holds a printer driver GUID.
            if (driver.Type == DriverType.V4)
            {
                var driverSpecificOperations = DriverSpecificOperations.For(di.pName);
                if (driverSpecificOperations != null)
                {
                    driver.AdditionalFolders = driverSpecificOperations.ListAdditionalFolders();
                    driver.AdditionalRegistryKeys = driverSpecificOperations.ExportAdditionalRegistryKeys();
                    Logger.Log($"[Driver.Create] created object driver {di.pName}");
                }
            }

            return driver;
        }

        private void RestoreFiles(string srcFolder)
        {
            // All files are copied by file name from one flat source folder, which is the layout
            // ExportV3Files produces.
            var driverFolder = WinspoolDriver.GetPrinterDriverDirectory();
            var processorFolder = WinspoolProcessor.GetPrintProcessorDirectory();
            Logger.Log($"[Driver.RestoreFiles] Discovered driverFolder '{driverFolder}', processorFolder '{processorFolder}'");
            {
                var fullSrcFolder = Path.GetFullPath(srcFolder);
                Logger.Log($"[Driver.RestoreFiles] Restore driver '{Name}' files from '{fullSrcFolder}'");
                CopyDriverFile(fullSrcFolder, DriverInfo8.pConfigFile, driverFolder, "ConfigFile");
                CopyDriverFile(fullSrcFolder, DriverInfo8.pDataFile, driverFolder, "DataFile");
                CopyDriverFile(fullSrcFolder, DriverInfo8.pDriverPath, driverFolder, "DriverPath");
                CopyDriverFile(fullSrcFolder, DriverInfo8.pHelpFile, driverFolder, "HelpFile");
                CopyDriverFile(fullSrcFolder, DriverInfo8.pszInfPath, driverFolder, "InfFile");
                // Null paths, such as a driver with no monitor file, are skipped inside
                // CopyDriverFile.
                CopyDriverFile(fullSrcFolder, MonitorDriverPath, driverFolder, "MonitorFile");
                foreach (var dependentFile in DependentFiles)
                {
                    CopyDriverFile(fullSrcFolder, dependentFile, driverFolder, "one of DependentFiles");
                }
                foreach (var printProcessorFile in PrintProcessorFiles)
                {
                    // Print processor files go to the print processor folder rather than the
                    // driver folder.
                    CopyDriverFile(fullSrcFolder, printProcessorFile, processorFolder, "one of PrintProcessorFiles");
                }
                // Also put MonitorDriverPath to system32 folder
                CopyDriverFile(fullSrcFolder, MonitorDriverPath, Environment.SystemDirectory, "MonitorFile");
            }
        }

        private void DeleteFolder(string folderPath)
        {
            Logger.Log($"[Driver.DeleteFolder] Delete folder '{folderPath}'");
            // The delete is recursive, so the whole staging tree is removed.
            Directory.Delete(folderPath, true);
        }

        private void ExportV3Files(string dst)
        {
            Logger.Log($"[Driver.ExportV3Files] Copy files to folder '{Path.GetFullPath(dst)}'");
            // Files are copied flat into dst, so files with the same name from different folders
            // land on one path.
            Helper.CopyFile(DriverInfo8.pDriverPath, dst);
            Helper.CopyFile(DriverInfo8.pDataFile, dst);
            Helper.CopyFile(DriverInfo8.pConfigFile, dst);
            Helper.CopyFile(DriverInfo8.pHelpFile, dst);
            Helper.CopyFile(DriverInfo8.pszInfPath, dst);
            foreach (var file in PrintProcessorFiles)
            {
                // A processor file whose name matches a dependent file, ignoring case, is skipped
                // here because the dependent-file loop below copies a file of that name anyway.
                if (!DependentFiles.Any(x => Path.GetFileName(x).Equals(Path.GetFileName(file), StringComparison.OrdinalIgnoreCase)))
                {
                    Helper.CopyFile(file, dst);
                }
            }

            foreach (var file in DependentFiles)
            {
                Helper.CopyFile(file, dst);
            }
            if (!string.IsNullOrEmpty(MonitorDriverPath))
            {
                // Path.Combine returns MonitorDriverPath unchanged when it is rooted and otherwise
                // resolves it inside the system directory.
                Helper.CopyFile(Path.Combine(Environment.SystemDirectory, MonitorDriverPath), dst);
            }
        }

        private void CopyV4Files(string dst)
        {
            Logger.Log($"[Driver.CopyV4Files] Copy files to folder '{Path.GetFullPath(dst)}'");
            // The whole driver store folder is copied, not just the files listed in the driver
            // record.
            var packageFolder = GetDriverPackageFolderName(DriverInfo8.pszInfPath);
            Logger.Log($"[Driver.CopyV4Files] Copied files from folder '{packageFolder}'");
            Helper.CopyFolderContents(packageFolder, dst);
        }

        internal static string GetDriverPackageFolderName(string driverInfPath)
        {
            // Example: for C:\Windows\System32\DriverStore\FileRepository\prn.inf_amd64_x\prn.inf,
            // startIndex moves past "FileRepository\" to the package folder name, endIndex is the
            // separator after that name, and the result is
            // C:\Windows\System32\DriverStore\FileRepository\prn.inf_amd64_x.
            const string rootPathMatch = @"DriverStore\FileRepository";
            var startIndex = driverInfPath.IndexOf(rootPathMatch, StringComparison.OrdinalIgnoreCase);
            // An INF outside the driver store, or one lying directly in FileRepository with no
            // package subfolder, cannot be mapped to a package folder and throws.
            if (startIndex == -1)
            {
                throw new Exception("Could not find v4 package folder");
            }
            startIndex += rootPathMatch.Length + 1;
            var endIndex = driverInfPath.IndexOf(Path.DirectorySeparatorChar, startIndex + 1);
            if (endIndex == -1)
            {
                throw new Exception("Could not find v4 package folder");
            }
            return driverInfPath.Substring(0, endIndex);
        }

        private void InstallPrintProcessor()
        {
            Logger.Log($"[Driver.InstallPrintProcessor] Install print processor '{DriverInfo8.pszPrintProcessor}'");
            // A driver without a print processor name has nothing to register.
            if (DriverInfo8.pszPrintProcessor == null)
            {
                Logger.Log($"[Driver.InstallPrintProcessor] Print processor, skip");
                return;
            }
            // Processor names are matched exactly; a processor that already exists under this name
            // is left as it is.
            if (WinspoolProcessor.Enum().Any(pp => pp.pName == DriverInfo8.pszPrintProcessor))
            {
                Logger.Log($"[Driver.InstallPrintProcessor] Print process exists '{DriverInfo8.pszPrintProcessor}', skip");
                return;
            }
            WinspoolProcessor.Add(DriverInfo8.pszPrintProcessor, PrintProcessorFiles);
        }

        private void InstallPrintMonitor()
        {
            Logger.Log($"[Driver.InstallPrintMonitor] Install print monitor '{DriverInfo8.pMonitorName}' using driver path '{MonitorDriverPath}'");
            // Both the monitor name and its driver file are needed; if either is missing, nothing
            // is installed.
            if (string.IsNullOrEmpty(DriverInfo8.pMonitorName))
            {
                Logger.Log($"[{nameof(Driver)}.{nameof(InstallPrintMonitor)}] Print monitor name is null, skip");
                return;
            }
            if (string.IsNullOrEmpty(MonitorDriverPath))
            {
                Logger.Log($"[Driver.InstallPrintMonitor] MonitorFilePath of '{DriverInfo8.pMonitorName}' is null, skip");
                return;
            }
            // A monitor that already exists under this name is left in place.
            if (Monitor.ListMonitors().Any(m => m.Name == DriverInfo8.pMonitorName))
            {
                Logger.Log($"[Driver.InstallPrintMonitor] Print monitor '{DriverInfo8.pMonitorName}' already exists, skip");
                return;
            }
            WinspoolMonitor.Add(DriverInfo8.pMonitorName, MonitorDriverPath);
        }

        private void CopyDriverFile(string srcFolder, string driverFilePath, string dstFolder, string fileSpec)
        {
            if (driverFilePath == null)
            {
                Logger.Log($"[Driver.CopyDriverFile] Name of '{fileSpec}' is null, skip copying");
                return;
            }
            // Only the file name of the recorded path is used, so the source folder must hold the
            // files flat.
            var srcFilePath = Path.Combine(srcFolder, Path.GetFileName(driverFilePath));
            // Only IO and access errors are swallowed; any other exception still aborts the
            // restore.
            try
            {
                Helper.CopyFile(srcFilePath, dstFolder);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Logger.Log($"[Driver.CopyDriverFile] Failed to copy file '{driverFilePath}' of '{fileSpec}', exception message was '{e.Message}', ignored");
            }
        }

        private static string DecodeDriverVersion(long dwlDriverVersion)
        {
            var major = (dwlDriverVersion >> 48) & 0xffff;
            var minor = (dwlDriverVersion >> 32) & 0xffff;
            var build = (dwlDriverVersion >> 16) & 0xffff;
            var revision = (dwlDriverVersion >> 0) & 0xffff;

            return string.Format("{0}.{1}.{2}.{3}", major, minor, build, revision);
        }
    }
}
