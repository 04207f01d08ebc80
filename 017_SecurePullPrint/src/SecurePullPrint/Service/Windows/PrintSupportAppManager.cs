/*
 * Installs and removes a print support app package on 64-bit Windows build 26100 or later, and
 * links it to IPP print queues. Install and uninstall start a helper executable next to this
 * assembly with command-line switches and log its output, read through an anonymous pipe. A
 * successful install reports the package full name, which is parsed and cached in
 * ScoutPsaPackageInfo. ApplyPsaToIppQueueAsync writes that package's app id into a registry
 * association for the queue's hardware id. TryRestorePsaRegistration registers the cached package
 * for a user session.
 */
using System.Text.RegularExpressions;
using Microsoft.Win32;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Service;
using ElteLix.SecurePullPrint.Service.OsSpecific;
using SecurePullPrint.Service.Windows.Ipc;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SecurePullPrint.Service.Windows
{
    internal class PrintSupportAppManager : IPrintSupportAppManager
    {
        #region Privates readonly 
        // Pattern: {PackageName}_{Version}_{Architecture}__{PublisherId}
        private static readonly Regex RegexPackageFullName = new Regex(@"^(?<name>.+)_(?<ver>[^_]+)_(?<arch>[^_]+)__(?<hash>[^_]+)$");

        // Pattern: x.x.x.x
        private static readonly Regex RegexVersion = new Regex(@"\d+\.\d+\.\d+\.\d+");

        // Pattern: {ScoutPsaPackage_}{Version}.msix
        private const string ScoutPsaPackageName = "ScoutPrintSupportApp";
        private const string ScoutPsaMsixPrefix = "ScoutPsaPackage_";

        /// <summary>
        /// Publisher hash used to build the app id when no package info has been cached.
        /// </summary>
        private const string DefaultPublisherHash = "awwhpteb8fgjw";
        #endregion

        #region Singleton
        /// <summary>
        /// Shared instance that uses the default paths derived from this assembly's folder.
        /// </summary>
        public static PrintSupportAppManager Instance { get; } = new PrintSupportAppManager();

        /// <summary>
        /// Null arguments fall back to paths next to the running assembly.
        /// </summary>
        public PrintSupportAppManager(string packageMsixFolder = null, string executionExeFile = null)
        {
            PackageMsixFolder = packageMsixFolder ?? GetPackageMsixFolder();
            ExecutionExeFile = executionExeFile ?? GetExecutionExeFile();
        }
        #endregion

        public string PackageMsixFolder { get; }

        public string ExecutionExeFile { get; }

        /// <summary>
        /// Set only by UpdatePackageInfo after an install that exits 0 and reports a parsable name;
        /// null until then.
        /// </summary>
        public PackageInfo ScoutPsaPackageInfo { get; private set; }

        /// <summary>
        /// Returns early when any blueprint flag is set, when the OS prerequisites fail, or when no
        /// .msix is found; otherwise it runs the helper with /InstallPsa and waits up to ten
        /// minutes.
        /// </summary>
        public void TryInstallPsaApp(ElteLix.SecurePullPrint.Service.OsSpecific.IRegistry registry)
        {
            if (IsBlueprint(registry))
            {
                return;
            }

            if (!CheckPsaPrerequisites())
            {
                return;
            }

            var packageFile = GetPackageMsixFile();
            if (packageFile == null)
            {
                Logger.Log($"[{nameof(PrintSupportAppManager)}.{nameof(TryInstallPsaApp)}] Skip. No .msix file found in '{PackageMsixFolder}'");
                return;
            }

            Logger.Log($"[{nameof(PrintSupportAppManager)}.{nameof(TryInstallPsaApp)}] PackageName:'{ScoutPsaPackageName}' PackagePath:'{packageFile}'");

            string packageFullName = null;
            // The callback logs every line but keeps only the first full name found, so a later
            // marker line can't replace it.
            using (var pipeReader = new AnonymousPipeReader(line => {
                Logger.Log($"[{nameof(PrintSupportAppManager)}.ExecutorOutput] {line}");
                if (packageFullName == null)
                {
                    packageFullName = TryExtractPackageFullName(line);
                }
            }))
            {
                // The value returned by Start is handed to the helper as /PipeOut, so the helper
                // can write its output to this reader.
                var pipeOut = pipeReader.Start();
                var args = $@"/InstallPsa /PackagePath:""{packageFile}"" /PipeOut:{pipeOut}";
                using (var p = StartExecutionClient(args))
                {
                    var timeout = TimeSpan.FromMinutes(10);
                    // On timeout only an error is logged; no exception is raised and the cached
                    // package info is left as it was.
                    if (p.WaitForExit((int)timeout.TotalMilliseconds))
                    {
                        Logger.Log($"[{nameof(PrintSupportAppManager)}.{nameof(TryInstallPsaApp)}] Executor has exited. Exit code:{p.ExitCode}");
                        // A nonzero exit leaves the cache unchanged, even if a name was already
                        // read.
                        if (p.ExitCode == 0)
                        {
                            // The executor's last lines may still be in the pipe when it has
                            // exited, so they are read before the name is used. A missing name
                            // in the output leaves the previous package info unchanged.
                            pipeReader.WaitForOtherPartyClosed(TimeSpan.FromSeconds(10));
                            UpdatePackageInfo(packageFullName);
                        }
                    }
                    else
                    {
                        Logger.LogError($"[{nameof(PrintSupportAppManager)}.{nameof(TryInstallPsaApp)}] Executor timed out in {timeout}");
                    }
                }
            }
        }

        /// <summary>
        /// Runs the helper with /UninstallPsa and /RemovePsaAssociation for the fixed package name;
        /// the exit code is only logged and ScoutPsaPackageInfo isn't cleared.
        /// </summary>
        public void TryUninstallPsaApp()
        {
            if (!CheckPsaPrerequisites())
            {
                return;
            }

            Logger.Log($"[{nameof(PrintSupportAppManager)}.{nameof(TryUninstallPsaApp)}] PackageName:'{ScoutPsaPackageName}'");

            using (var pipeReader = new AnonymousPipeReader(line => {
                Logger.Log($"[{nameof(PrintSupportAppManager)}.ExecutorOutput] {line}");
            }))
            {
                var pipeOut = pipeReader.Start();
                var args = $@"/UninstallPsa /PackageName:{ScoutPsaPackageName} /RemovePsaAssociation /PipeOut:{pipeOut}";
                using (var p = StartExecutionClient(args))
                {
                    var timeout = TimeSpan.FromMinutes(10);
                    if (p.WaitForExit((int)timeout.TotalMilliseconds))
                    {
                        Logger.Log($"[{nameof(PrintSupportAppManager)}.{nameof(TryUninstallPsaApp)}] Executor has exited. ExitCode:{p.ExitCode}");
                    }
                    else
                    {
                        Logger.LogError($"[{nameof(PrintSupportAppManager)}.{nameof(TryUninstallPsaApp)}] Executor timed out in {timeout}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the prerequisites fail and true after the association is written. It
        /// returns false when dontThrow catches an error, such as a missing hardware id. With
        /// dontThrow false, errors propagate.
        /// </summary>
        public async Task<bool?> ApplyPsaToIppQueueAsync(string osQueueName, bool dontThrow)
        {
            if (!CheckPsaPrerequisites())
            {
                return null;
            }

            try
            {
                string hardwareId = await GetPrinterHardwareIdAsync(osQueueName) ?? throw new InvalidOperationException($"Failed to get printer hardware id for '" + osQueueName + "'");
                // The cached app id is preferred; without it the default is built in the same
                // Name_Hash!App form that PackageInfo.AppAumid produces.
                string aumid = ScoutPsaPackageInfo?.AppAumid;
                if (aumid == null)
                {
                    Logger.Log($"[{nameof(PrintSupportAppManager)}.{nameof(ApplyPsaToIppQueueAsync)}] Cached ScoutPsaPackageInfo not found. Use default value.");
                    aumid = ScoutPsaPackageName + "_" + DefaultPublisherHash + "!App";
                }
                AddPsaAssociation(hardwareId, aumid);
                Logger.Log($"[{nameof(PrintSupportAppManager)}.{nameof(ApplyPsaToIppQueueAsync)}] Psa associated to Printer:'{osQueueName}' HardwareId:{hardwareId} Psa:{aumid}");
                return true;
            }
            catch (Exception ex) when (dontThrow)
            {
                Logger.LogError($"[{nameof(PrintSupportAppManager)}.{nameof(ApplyPsaToIppQueueAsync)}] {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Acts only when a full name is cached, so it does nothing before a successful install. A
        /// null usersSupport is rejected only when there is a name to register. Any object that
        /// isn't an IUsersElectronSupport makes the cast throw.
        /// </summary>
        public void TryRestorePsaRegistration(int userSessionId, ElteLix.SecurePullPrint.Service.OsSpecific.IUsers usersSupport)
        {
            var fullName = ScoutPsaPackageInfo?.FullName;
            if (string.IsNullOrEmpty(fullName))
            {
                return;
            }

            if(usersSupport == null)
            {
                throw new ArgumentNullException(nameof(usersSupport));
            }

            Logger.Log($"[{nameof(PrintSupportAppManager)}.{nameof(TryRestorePsaRegistration)}] For user with session id {userSessionId}");
            var args = $@"/RegisterPackageForCurrentUser /PackageFullName:{fullName}";
            ((IUsersElectronSupport)usersSupport).StartUserProgram(userSessionId, this.ExecutionExeFile, args);
        }


        /// <summary>
        /// Reads HardwareID up to five times (retry 4 down to 0), pausing one second between reads
        /// but not after the last, so it takes about four seconds at most. A value starting with
        /// PSA_ is returned at once. Otherwise it returns the last non-null value seen, or null if
        /// the value never appeared.
        /// </summary>
        internal static async Task<string> GetPrinterHardwareIdAsync(string osQueueName)
        {
            string key = @"SYSTEM\CurrentControlSet\Control\Print\Printers\" + osQueueName + @"\PnPData";
            string candidate = null;
            /* Retry because that we usually get null at first time. Most likely the registry key is not fully there. */
            int retry = 4;
            while (retry >= 0)
            {
                // OpenSubKey gives null when the key is absent, and the null-conditional read then
                // treats that like a missing value.
                using (RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, false))
                {
                    string value = registryKey?.GetValue("HardwareID", null) as string;
                    if (value != null)
                    {
                        if (value.StartsWith("PSA_", StringComparison.OrdinalIgnoreCase))
                        {
                            return value;
                        }
                        else
                        {
                            Logger.LogVerbose($"[{nameof(PrintSupportAppManager)}.{nameof(GetPrinterHardwareIdAsync)}] Found id '{value}'. Not starts with 'PSA', will try again. ");
                            candidate = value;
                        }
                    }
                    if (retry > 0)
                    {
                        Logger.LogVerbose($"[{nameof(PrintSupportAppManager)}.{nameof(GetPrinterHardwareIdAsync)}] Retry in 1 second.");
                        await Task.Delay(1000);
                    }
                } 
                retry--;
            }
            return candidate;
        }

        /// <summary>
        /// Writes one value under the association key, with the hardware id as its name and the app
        /// id as its data, so a later call for the same printer overwrites it; CreateSubKey opens
        /// the key if it already exists.
        /// </summary>
        internal static void AddPsaAssociation(string printerHardwareId, string psaApp)
        {
            string key = @"SYSTEM\CurrentControlSet\Control\Print\PSA\Association";
            using (RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key, true))
            {
                registryKey.SetValue(printerHardwareId, psaApp);
            }
        }

        internal static bool CheckPsaPrerequisites()
        {
            // Both must hold: 64-bit Windows and a version of at least 10.0.26100.0. The install,
            // uninstall and apply operations check this first.
            return Utilities.IsWindows64Bit && Environment.OSVersion.Version >= new Version(10, 0, 26100, 0);
        }

        private static string GetPackageMsixFolder()
        {
            // '<SecurePullPrintDir>\Providers\ScoutServices\..\..' => '<SecurePullPrintDir>\PrintSupportApp'
            return Path.GetFullPath(Path.Combine(GetExeFolder(), "..", "..", "PrintSupportApp"));
        }

        private static string GetExecutionExeFile()
        {
            // The helper executable is expected in the same folder as this assembly.
            return Path.GetFullPath(Path.Combine(GetExeFolder(), "SpoolerService.UserAgent.exe"));
        }

        internal static Version ExtractVersion(string str)
        {
            // The pattern isn't anchored, so the first four-part dotted number anywhere in the
            // string is taken, e.g. ScoutPsaPackage_1.2.10.0.msix gives 1.2.10.0. If there is no
            // such number, or a part is too large for Version, the result is null.
            var match = RegexVersion.Match(str);
            return match.Success && Version.TryParse(match.Value, out var ver) ? ver : null;
        }

        internal string GetPackageMsixFile()
        {
            // Directory.GetFiles throws when the folder doesn't exist, and that exception reaches
            // the caller of TryInstallPsaApp.
            var fileNames = Directory.GetFiles(PackageMsixFolder, $@"{ScoutPsaMsixPrefix}*.msix");
            //Treat multiple msix file as abnormal case, just logs and select the one with latest version
            if (fileNames.Length > 1)
            {
                var query = (from fileName in fileNames
                             let version = ExtractVersion(fileName)
                             orderby version
                             select new { fileName, version }).ToList();
                foreach (var item in query)
                {
                    Logger.Log($"[{nameof(PrintSupportAppManager)}.{nameof(GetPackageMsixFile)}] Multiple msix found - " + item.fileName);
                }
                return query.Last().fileName;
            }
            // A single file is returned as is; no file gives null, which TryInstallPsaApp treats
            // as nothing to install.
            return fileNames.FirstOrDefault();
        }

        /// <summary>
        /// Output isn't redirected here, because the helper reports through the pipe passed in its
        /// arguments.
        /// </summary>
        private Process StartExecutionClient(string args)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = ExecutionExeFile,
                Arguments = args,
                CreateNoWindow = true,
                UseShellExecute = false
            };

            Logger.Log("[PrintSupportAppManager.StartExecutionClient] Args: " + args);
            return Process.Start(startInfo) ?? throw new InvalidOperationException("Process.Start returns null.");
        }

        /// <summary>
        /// Skips a null name and one equal to the cached FullName; a name that doesn't parse is
        /// logged and the old info is kept.
        /// </summary>
        internal void UpdatePackageInfo(string packageFullName)
        {
            if (packageFullName == null || ScoutPsaPackageInfo?.FullName == packageFullName)
            {
                return;
            }

            var pkg = GetPackageInfo(packageFullName);
            if (pkg == null)
            {
                Logger.LogError($"[{nameof(PrintSupportAppManager)}.{nameof(UpdatePackageInfo)}] Skip. Invalid input:" + packageFullName);
                return;
            }

            ScoutPsaPackageInfo = pkg;
            Logger.Log($"[{nameof(PrintSupportAppManager)}.{nameof(UpdatePackageInfo)}] Updated to '{packageFullName}'");
            return;
        }

        private static bool IsBlueprint(ElteLix.SecurePullPrint.Service.OsSpecific.IRegistry registry)
        {
            // Any one of the three blueprint flags is enough to skip installation.
            return registry.IsBlueprintMode || registry.IsBlueprintServerlessMode || registry.IsBlueprintServerlessCopyMode;
        }

        private static string GetExeFolder()
        {
            // Base folder for both default paths chosen in the constructor.
            return Path.GetDirectoryName(typeof(PrintSupportAppManager).Assembly.Location) ?? throw new InvalidOperationException($"{nameof(GetExeFolder)} returns null.");
        }

        internal static string TryExtractPackageFullName(string line)
        {
            int start = line.IndexOf("ScoutPsaProvisioned:", StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }
            return line.Substring(start)
                .Split(' ')
                .First()
                .Split(':')
                .Last()
                .Trim('\'');
        }
        /// <summary>
        /// Null or non-matching input is logged and gives null; a match is split into its four
        /// groups with no further checks.
        /// </summary>
        internal static PackageInfo GetPackageInfo(string packageFullName)
        {
            //Pattern: {PackageName}_{Version}_{Architecture}__{PublisherId}
            var match = RegexPackageFullName.Match(packageFullName ?? "");
            if (!match.Success)
            {
                Logger.LogError($"[{nameof(PrintSupportAppManager)}.{nameof(GetPackageInfo)}] Invalid package full name - " + packageFullName);
                return null;
            }

            var name = match.Groups["name"].Value;
            var ver = match.Groups["ver"].Value;
            var arch = match.Groups["arch"].Value;
            var hash = match.Groups["hash"].Value;
            return new PackageInfo(name, ver, arch, hash);
        }

        /// <summary>
        /// Holds the four parts of a package full name as plain strings; the version isn't parsed.
        /// </summary>
        internal class PackageInfo
        {
            public PackageInfo(string name, string version, string arch, string publisherHash)
            {
                Name = name;
                Version = version;
                Arch = arch;
                PublisherHash = publisherHash;
            }

            public string Name { get; }

            public string Version { get; }

            public string Arch { get; }

            public string PublisherHash { get; }

            /// <summary>
            /// App id in the form Name_PublisherHash!App, e.g. Pkg_h!App; version and architecture
            /// are not part of it.
            /// </summary>
            public string AppAumid => Name + "_" + PublisherHash + "!App";

            /// <summary>
            /// Joins the parts in the same layout the regex parsed, so for matching input FullName
            /// equals the original string, which UpdatePackageInfo relies on when comparing names.
            /// </summary>
            public string FullName => Name + "_" + Version + "_" + Arch + "__" + PublisherHash;

            public override string ToString()
            {
                return FullName;
            }
        }
    }
}
