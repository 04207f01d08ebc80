using System;
using System.Collections.Generic;

namespace ElteLix.SecurePullPrint.Service.OsSpecific
{
    /// <summary>The service's machine settings, as the OS provider reads them.</summary>
    public interface IRegistry
    {
        string BlueprintMachineGuid { get; }
        bool IsBlueprintMode { get; }
        bool IsBlueprintServerlessMode { get; }
        bool IsBlueprintServerlessCopyMode { get; }
        bool IsBlueprintAuthenticateUsersEnabled { get; }
        string BpIppServer { get; }
        bool WfhModeEnabled { get; }
        bool IsPrintServer { get; }
        bool LogsIncludeVerbose { get; }
        bool PrintServerHostSecureQueue { get; }
        int SettingsUpdateFrequencyOverrideMins { get; }
        int OfflineModeCacheTimeoutOverrideSecs { get; }
        Dictionary<string, string> PublicApis { get; }
        bool EnforceCertificateValidation { get; }
        string FendeNorerName { get; }
        bool ProxyBypassEnabled { get; }
        string ProxyUrl { get; }
        string ProxyUsername { get; }
        string ProxyPassword { get; }
        string PrintScoutAppDataPath { get; }
        string SpoolerServiceAppDataFolder { get; }
        string CustomizedDomain { get; }
        string DefaultDataPrivacyRegion { get; }
        Guid? InitialLocation { get; }
        bool IsSilentInstallMode { get; }
        string PrintScoutUiAppPath { get; }
        bool UseLocalIppServer { get; }
        bool IppSecureQueueEnabled { get; }
        string IppSecureQueueOptions { get; }

        void Reload();
        bool? IsWindowsProtectedPrintEnabled();
        void WriteJobTcpPortForPortMonitor(int port);
        string GetCurrentUsersLocale();
        void SetCurrentUsersLocale(string locale);
        string GetAgentVersion();
    }
}
