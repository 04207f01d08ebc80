/*
 * Reads the print agent's configuration from the 32-bit view of HKEY_LOCAL_MACHINE and exposes it
 * through IRegistry. The constructor reads the PrintTracker keys first (operating mode,
 * print-server and authentication flags), because the serverless flag decides how the later
 * PrintAgent block fills PublicApis. Those snapshot values then stay fixed for the object's
 * lifetime; PublicApis is the exception, and Reload can refresh it. BlueprintMachineGuid, the
 * locale, the deferred install action and the protected-print policy are read from the registry on
 * each call instead. A few methods write back: the locale, the job TCP port, and the removal of
 * the deferred install action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Runtime.CompilerServices;

using Microsoft.Win32;

using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Service;
using ElteLix.SecurePullPrint.Service.OsSpecific;

namespace SecurePullPrint.Service.Windows
{
    public class Registry : IRegistry
    {
        private const string RegKeyFendeNorService = @"SOFTWARE\ElteLix\PrintAgent\FendeNorService";
        private const string RegKeyPrintAgent = @"SOFTWARE\ElteLix\PrintAgent";
        private const string RegValueUsersLocale = "UsersLocale";

        /// <summary>
        /// Read from the registry on every access, not cached by the constructor.
        /// </summary>
        public string BlueprintMachineGuid => ReadBpMachineGuid();

        public bool IsBlueprintMode { get; }
        public bool IsBlueprintServerlessMode { get; }
        public bool IsBlueprintServerlessCopyMode { get; }
        public bool IsBlueprintAuthenticateUsersEnabled { get; }
        public string BpIppServer { get; }
        public bool WfhModeEnabled { get; }
        public bool IsPrintServer { get; }
        public bool LogsIncludeVerbose { get; }
        public bool PrintServerHostSecureQueue { get; }
        public int SettingsUpdateFrequencyOverrideMins { get; }
        public int OfflineModeCacheTimeoutOverrideSecs { get; }
        /// <summary>
        /// The only snapshot value with a setter, so Reload can replace it. It stays null when
        /// neither a PublicAPIs value nor serverless mode supplies it.
        /// </summary>
        public Dictionary<string, string> PublicApis { get; private set; }
        public bool EnforceCertificateValidation { get; }
        public string FendeNorerName { get; }
        public bool ProxyBypassEnabled { get; }
        public string ProxyUrl { get; }
        public string ProxyUsername { get; }
        public string ProxyPassword { get; }

        public string PrintScoutAppDataPath => CoreConfiguration.PrintScoutAppDataFolder;
        public string SpoolerServiceAppDataFolder => CoreConfiguration.SpoolerServiceAppDataFolder;

        public string CustomizedDomain { get; }
        public string DefaultDataPrivacyRegion { get; }
        public Guid? InitialLocation { get; } 
        public bool IsSilentInstallMode { get; }

        /// <summary>
        /// Path.Combine with one argument returns it unchanged, so this is simply the application
        /// base directory.
        /// </summary>
        public string PrintScoutUiAppPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory);

        public bool UseLocalIppServer { get; }

        public bool IppSecureQueueEnabled { get; }
        public string IppSecureQueueOptions { get; }


        /// <summary>
        /// Missing keys or values fall back through the ?? defaults. A value stored with a
        /// different type than its cast expects (a string read as int?, for example) makes the cast
        /// throw out of the constructor.
        /// </summary>
        public Registry()
        {
            using (var agentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var printTrackerKey = agentKey?.OpenSubKey(@"SOFTWARE\ElteLix\PrintAgent\PrintTracker", false))
            {
                IsPrintServer = ((int?)printTrackerKey?.GetValue("PrintServer") ?? 0) == 1;

                // Stays false unless PrintServer is also 1.
                PrintServerHostSecureQueue = IsPrintServer && ((int?)printTrackerKey?.GetValue("PrintServerHostSecureQueue") ?? 0) == 1;

                // The comparison is exact but ignores case. "blueprint" sets only IsBlueprintMode,
                // "BlueprintServerless" sets only the serverless flag, and a missing value leaves
                // both false.
                IsBlueprintMode = string.Compare("Blueprint", (string)(printTrackerKey?.GetValue("OperatingMode") ?? string.Empty), ignoreCase: true) == 0;
                IsBlueprintServerlessMode = string.Compare("BlueprintServerless", (string)(printTrackerKey?.GetValue("OperatingMode") ?? string.Empty), ignoreCase: true) == 0;

                UseLocalIppServer = ((int?)printTrackerKey?.GetValue("UseLocalIppServer") ?? 0) == 1;
            }

            using (var agentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var printTrackerKey = agentKey?.OpenSubKey(@"SOFTWARE\ElteLix\PrintAgent\PrintTracker\PrintProfiler", false))
            {
                // Read from the PrintProfiler subkey; a missing key or value means disabled.
                IsBlueprintAuthenticateUsersEnabled = ((int?)printTrackerKey?.GetValue("AuthenticationEnabled") ?? 0) == 1;
            }

            using (var agentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var agentSettingsKey = agentKey?.OpenSubKey(RegKeyPrintAgent, false))
            {
                // A decryption failure leaves CustomizedDomain null instead of failing
                // construction; an empty or missing value is never decrypted.
                var customizedDomainEncrypted = (string)agentSettingsKey?.GetValue("customizedDomainEncrypted", "");
                if (!string.IsNullOrEmpty(customizedDomainEncrypted))
                {
                    try
                    {
                        CustomizedDomain = SecurityUtil.Unprotect(customizedDomainEncrypted);
                    }
                    catch (Exception) {
                        CustomizedDomain = null;
                    }
                }

                // Zero means no override is configured.
                SettingsUpdateFrequencyOverrideMins = (int?)agentSettingsKey?.GetValue($"SettingsUpdateFrequencyOverrideMins") ?? 0;
                OfflineModeCacheTimeoutOverrideSecs = (int?)agentSettingsKey?.GetValue($"OfflineModeCacheTimeoutOverrideSecs") ?? 0;
                BpIppServer = agentSettingsKey?.GetValue("bpIppServer") as string ?? "";

                // Backwards compatibility keys
                var apis = agentSettingsKey?.GetValue("PublicAPIs") as string[];
                if (apis is not null)
                {
                    // Each entry has the form name=value. Entries without '=' are dropped, and
                    // only the text between the first and second '=' is kept ("A=b=c" gives A
                    // mapped to b). A repeated name makes ToDictionary throw, and names compare
                    // case-sensitively.
                    PublicApis = apis
                        .Where(api => api.Contains("="))
                        .Select(api => api.Split('='))
                        .ToDictionary(parts => parts[0], parts => parts[1]);
                }
                // End new backwards compatibility keys

                if (IsBlueprintServerlessMode)
                {
                    // In serverless mode, derived URLs replace whatever PublicAPIs supplied. The
                    // copy-mode flag is read only here and stays false otherwise.
                    var serverlessUrl = (string)agentSettingsKey?.GetValue("ServerlessUrl");
                    var webSocketPort = (int?)agentSettingsKey?.GetValue("websocketport");
                    PublicApis = FakePublicApis(serverlessUrl, webSocketPort);

                    IsBlueprintServerlessCopyMode = ((int?)agentSettingsKey?.GetValue("BlueprintServerlessCopy") ?? 0) == 1;
                }

                // Unlike the other flags, a missing value counts as enabled.
                EnforceCertificateValidation = ((int?)agentSettingsKey?.GetValue("EnforceCertificateValidation") ?? 1) == 1; // 1 = By Default

                FendeNorerName = (string)agentSettingsKey?.GetValue("FendeNorerName");

                ProxyBypassEnabled = ((int?)agentSettingsKey?.GetValue("ProxyBypassEnabled") ?? 0) == 1;

                ProxyUrl = (string)agentSettingsKey?.GetValue("ProxyUrl");

                ProxyUsername = (string)agentSettingsKey?.GetValue("ProxyUsername");

                ProxyPassword = (string)agentSettingsKey?.GetValue("ProxyPassword");

                WfhModeEnabled = ((int?)agentSettingsKey?.GetValue("WfhModeEnabled") ?? 0) == 1;

                DefaultDataPrivacyRegion = (string)agentSettingsKey?.GetValue("DefaultDataPrivacyRegion");

                IppSecureQueueEnabled = ((int?)agentSettingsKey?.GetValue("IppSecureQueueEnabled") ?? 0) == 1;

                IppSecureQueueOptions = (string)agentSettingsKey?.GetValue("IppSecureQueueOptions");

                // A missing or non-GUID value yields null.
                InitialLocation = Guid.TryParse(agentSettingsKey?.GetValue("InitialLocation") as string, out var value) ? value : null;

                // Only an exact, case-sensitive "Silent" sets the flag.
                IsSilentInstallMode = (string)(agentSettingsKey?.GetValue("InstallInteractionLevel") ?? "") == "Silent";

            }

            // Verbose needs the Log key to exist and Level above 5: level 6 enables it, level 5
            // does not.
            LogsIncludeVerbose = TryGetPrintAgentLogLevel(out var printagentLogLevel) && printagentLogLevel > 5;
        }

        /// <summary>
        /// Only PublicApis is refreshed; every other property keeps its constructor value.
        /// </summary>
        public void Reload()
        {
            using (var agentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var agentSettingsKey = agentKey.OpenSubKey(RegKeyPrintAgent, false))
            {
                // Backwards compatibility keys
                var apis = (string[])agentSettingsKey?.GetValue("PublicAPIs");
                // Skipped in serverless mode so the URLs from FakePublicApis stay in place. A
                // missing value also leaves the current dictionary untouched.
                if (apis is not null && !IsBlueprintServerlessMode)
                {
                    PublicApis = apis
                        .Where(api => api.Contains("="))
                        .Select(api => api.Split('='))
                        .ToDictionary(parts => parts[0], parts => parts[1]);
                }
                // End backwards compatibility keys
            }
        }

        private string ReadBpMachineGuid()
        {
            using (var agentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var distributionAgentKey = agentKey?.OpenSubKey(@"SOFTWARE\ElteLix\PrintAgent\ComTasks\DistributionAgent", false))
            {
                return (string)distributionAgentKey?.GetValue("MachineGuid");
            }
        }

        public static string GetDeferredInstallAction()
        {
            using (var agentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var agentSettingsKey = agentKey.OpenSubKey(RegKeyPrintAgent, false))
            {
                // Null when the key or value is missing, or when the value is not a string.
                return agentSettingsKey?.GetValue("DeferredInstallAction", null) as string;
            }
        }

        public static void ClearDeferredInstallAction()
        {
            using (var agentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var agentSettingsKey = agentKey.OpenSubKey(RegKeyPrintAgent, true))
            {
                // Nothing happens when the key is missing. DeleteValue without a throw flag throws
                // ArgumentException when the value itself is absent.
                agentSettingsKey?.DeleteValue("DeferredInstallAction");
            }
        }

        /// <summary>
        /// Returns true when the policy value is an int above zero; false when it is missing, zero
        /// or not an int; null when the read throws. Uses the default registry view.
        /// </summary>
        public bool? IsWindowsProtectedPrintEnabled()
        {
            try
            {
                using var regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Microsoft\Windows NT\Printers\WPP", false);
                return (regKey?.GetValue("WindowsProtectedPrintMode", 0) is int wppMode) && wppMode > 0;
            }
            catch (Exception ex)
            {
                Logger.LogError($"[Registry.IsWindowsProtectedPrintEnabled] Exception: {ex.Message}");
            }
            return null;
        }

        public void WriteJobTcpPortForPortMonitor(int port)
        {
            using (var agentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var jobTcpPortKey = agentKey?.OpenSubKey(@"SOFTWARE\ElteLix\PrintAgent\SecureDeliveryPort", true))
            {
                // The key is only opened, never created, so without it the port is not recorded
                // and nothing signals that.
                if (jobTcpPortKey == null)
                {
                    return;
                }

                // An int argument is stored as a DWORD value.
                jobTcpPortKey.SetValue("JobTcpPort", port);
            }
        }

        private static Dictionary<string, string> FakePublicApis(string serverlessUrl, int? webSocketPort)
        {
            var publicApis = new Dictionary<string, string>()
            {
                { "PrintScoutSrApi", serverlessUrl },
                { "FendeNorDashboardApi", serverlessUrl }
            };

            var url = new Uri(serverlessUrl);
            var cloudConnectorUrl = $"wss://{url.Host}:{webSocketPort ?? 7777}/CloudConnector";
            publicApis.Add("CloudConnector", cloudConnectorUrl);

            var loginApiUrl = $"https://{url.Host}/login";
            publicApis.Add("LoginApi", loginApiUrl);

            return publicApis;
        }

        public string GetCurrentUsersLocale()
        {
            try
            {
                using (var localMachineRegistry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var secureRegKey = localMachineRegistry?.OpenSubKey(RegKeyFendeNorService, false))
                {
                    object value = secureRegKey?.GetValue(RegValueUsersLocale);
                    // Any stored type is returned through ToString. A missing key or value gives
                    // null, and so does any exception.
                    return value == null ? null : value.ToString();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("[Registry.GetCurrentUsersLocale] Exception: {0}", e.Message);
                return null;
            }
        }

        public void SetCurrentUsersLocale(string locale)
        {
            try
            {
                using (var localMachineRegistry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var secureRegKey = localMachineRegistry?.CreateSubKey(RegKeyFendeNorService, true))
                {
                    secureRegKey?.SetValue(RegValueUsersLocale, locale);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("[Registry.SetCurrentUsersLocale] Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Get our Service/Agent Version
        /// </summary>
        public string GetAgentVersion()
        {
            // Null when the entry assembly has no AssemblyFileVersionAttribute.
            var attribute = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute))?.FirstOrDefault();
            return (attribute as AssemblyFileVersionAttribute)?.Version;
        }

        /// <summary>
        /// Returns true whenever the Log key exists, even if Level is missing (level is then 0).
        /// Returns false with level 0 when the key is missing or reading throws.
        /// </summary>
        private static bool TryGetPrintAgentLogLevel(out int level)
        {
            try
            {
                using (var agentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var logKey = agentKey.OpenSubKey(@"SOFTWARE\ElteLix\PrintAgent\PrintAgentService\Log"))
                {
                    level = (int?)logKey?.GetValue("Level") ?? 0;
                    return logKey != null;
                }
            }
            catch (Exception)
            {
                level = 0;
                return false;
            }
        }
    }
}
