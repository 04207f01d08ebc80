/*
 * Holds the agent's local configuration in an abstract base whose derived classes load and persist
 * the values. Setters for the server URL, proxy, mode, region, public APIs, domain, printer name
 * and protocol store the value and then call the matching abstract Save method; other properties
 * change memory only. The static Current holds the active instance and is read directly by the
 * posting code, so it must be assigned before any job is processed. The class also normalises
 * server URLs, tests the operating mode, exposes installation paths, builds the machine's fully
 * qualified name and filters public API names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

using ElteLix.PrintAgent.Communication;
using ElteLix.PrintAgent.Contracts;

namespace ElteLix.PrintAgent
{
    public abstract partial class LocalConfig
    {
        public const string DeploymentType_Workstation = "Workstation";
        public const string DeploymentType_PrintServer = "PrintServer";

        /// <summary>
        /// Static and unsynchronised; null until a host assigns Current.
        /// </summary>
        static LocalConfig current;
        public abstract void Initialise();

        protected abstract void SaveOperatingMode();
        protected abstract void SaveServerUrl();
        protected abstract void SaveFendeNorerName();
        protected abstract void SaveDefaultDataPrivacyRegion();
        protected abstract void SaveProxySettings();
        protected abstract void SaveServerProtocolVersion();
        protected abstract void SavePublicApis();
        protected abstract void SaveCustomizedDomain();

        public abstract Guid PrepareMachineGuid(string salt = null, bool writeBack = false);
        public abstract DateTime? GetLastJobPostedTime();
        public abstract void SetLastJobPostedTime(DateTime utcTime);
        public abstract string GetRegisteredRegion();

        string operatingMode;
        bool isautoupdatedisabled;
        bool enforcecertificatevalidation;
        bool proxybypassenabled;
        CommunicationProtocolVersion communicationProtocolVersion;
        string serverUrl;
        Uri proxyUrl;
        string proxyUsername;
        string proxyPassword;
        bool printAgentIsInstalled;
        IList<Api> publicApis;
        string defaultDataPrivacyRegion;
        bool? ippSecureQueueEnabled;
        string ippSecureQueueOptions;
        string initialLocation;
        string initialLocationName;
        bool? refreshAgedPolicyOnPrint;
        PrintAgentType printAgentType;
        string customizedDomain;
        string fendeNorerName;
        bool bpServerlessCopy;
        string bpServerlessUrl;

        protected LocalConfig() { }

        /// <summary>
        /// Every LocalConfig.Current read in the posting and upload code goes through this
        /// property, so replacing it switches all of them at once.
        /// </summary>
        public static LocalConfig Current
        {
            get => current;
            set => current = value;
        }

        #region ClearUiValues

        /// <summary>
        /// Resets the values shown in a UI. Each assignment goes through its setter, so every
        /// persisted property is saved again. DefaultDataPrivacyRegion is written twice and ends as
        /// an empty string.
        /// </summary>
        public void ClearUiValues()
        {
            // The chained assignment runs right to left, so OpMode is set and saved first, then
            // CustomizedDomain, BpServerlessUrl and ServerUrl.
            ServerUrl = BpServerlessUrl = CustomizedDomain = OpMode = string.Empty;
            IsAutoUpdateDisabled = EnforceCertificateValidation = ProxyBypassEnabled = IsPrintAgentInstalled = false;
            ProxyUsername = ProxyPassword = null;
            DefaultDataPrivacyRegion = null;
            BpServerlessCopy = false;
            ProxyUrl = null;
            PublicApis = APIs.All;
            IppSecureQueueEnabled = null;
            IppSecureQueueOptions = String.Empty;
            InitialLocation = String.Empty;
            InitialLocationName = String.Empty;
            FendeNorerName = string.Empty;
            RefreshAgedPolicyOnPrint = false;
            PrintAgentType = PrintAgentType.Windows;
            DefaultDataPrivacyRegion = string.Empty;
        }

        #endregion

        public string ServerUrl
        {
            // Returns "" when no URL is stored.
            get => serverUrl?.ToString() ?? "";
            set
            {
                Uri.TryCreate((value ?? string.Empty).Trim(), UriKind.Absolute, out var url);
                var base_url = url?.ToString().TrimEnd('/');
                if (base_url != null && base_url.EndsWith("/api", StringComparison.OrdinalIgnoreCase))
                    base_url = base_url.Substring(0, base_url.Length - 4).TrimEnd('/');
                Uri.TryCreate(base_url + "/api/", UriKind.Absolute, out url);
                serverUrl = url?.ToString();
                SaveServerUrl();
            }
        }

        public string BpServerlessUrl
        {
            get => bpServerlessUrl;
            set
            {
                Uri.TryCreate((value ?? String.Empty).Trim(), UriKind.Absolute, out var url);
                var base_url = url?.ToString().TrimEnd('/');
                Uri.TryCreate(base_url + "/api/", UriKind.Absolute, out url);
                bpServerlessUrl = url?.AbsoluteUri;
            }
        }
        /// <summary>
        /// Held only in memory. JobPosting and JobUploadProcessing read it to decide on extra
        /// fendenor copies.
        /// </summary>
        public bool BpServerlessCopy
        {
            get => bpServerlessCopy;
            set => bpServerlessCopy = value;
        }

        public string CustomizedDomain
        {
            get => customizedDomain;
            set
            {
                customizedDomain = value;
                SaveCustomizedDomain();
            }
        }

        public string FendeNorerName
        {
            get => fendeNorerName;
            set
            {
                fendeNorerName = value;
                SaveFendeNorerName();
            }
        }

        public string OpMode
        {
            get => operatingMode;
            set
            {
                operatingMode = value;
                SaveOperatingMode();
            }
        }

        /// <summary>
        /// This and the other plain get/set flags are not saved by their setters; persistence is
        /// left to the derived class.
        /// </summary>
        public bool IsAutoUpdateDisabled
        {
            get => isautoupdatedisabled;
            set => isautoupdatedisabled = value;
        }

        public bool EnforceCertificateValidation
        {
            get => enforcecertificatevalidation;
            set => enforcecertificatevalidation = value;
        }

        public CommunicationProtocolVersion ServerProtocolVersion
        {
            get => communicationProtocolVersion;
            set
            {
                // Persisted on every assignment, including each successful blueprint batch call.
                communicationProtocolVersion = value;
                SaveServerProtocolVersion();
            }
        }

        public Uri ProxyUrl
        {
            get => proxyUrl;
            set
            {
                proxyUrl = value;
                SaveProxySettings();
            }
        }

        public string ProxyUsername
        {
            get => proxyUsername;
            set
            {
                proxyUsername = value;
                SaveProxySettings();
            }
        }

        public string ProxyPassword
        {
            get => proxyPassword;
            set
            {
                proxyPassword = value;
                SaveProxySettings();
            }
        }

        public WebProxy WebProxy
        {
            get
            {
                // Each read builds a new WebProxy and logs the user name, with the password shown
                // as asterisks when one is set. Explicit credentials are used only when both user
                // name and password are non-empty; otherwise the default network credentials
                // apply. A null ProxyUrl gives a proxy with no address.
                var proxy = new WebProxy();
                string userInfo = ProxyUsername + ":" + (string.IsNullOrEmpty(ProxyPassword) ? "" : "********");
                Log.Info("Proxy Credential: " + userInfo);

                if ((!string.IsNullOrEmpty(ProxyUsername)) && (!string.IsNullOrEmpty(ProxyPassword)))
                {
                    var proxyCreds = new NetworkCredential();
                    proxyCreds.UserName = ProxyUsername;
                    proxyCreds.Password = ProxyPassword;
                    proxy.Credentials = proxyCreds;
                }
                else
                {
                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }

                proxy.Address = ProxyUrl;

                return proxy;
            }
        }

        public bool ProxyBypassEnabled
        {
            get => proxybypassenabled;
            set => proxybypassenabled = value;
        }

        #region Public Api's

        public IList<Api> PublicApis
        {
            // Creates and keeps an empty list on first read, so the getter never returns null.
            // This lazy creation does not call SavePublicApis.
            get => publicApis ?? (publicApis = new List<Api>());
            set
            {
                // Null is stored as an empty list before saving.
                value = value ?? new List<Api>();
                publicApis = value;
                SavePublicApis();
            }
        }

        #endregion Public Api's

        #region Data Privacy

        public string DefaultDataPrivacyRegion
        {
            get => defaultDataPrivacyRegion;
            set
            {
                defaultDataPrivacyRegion = value;
                SaveDefaultDataPrivacyRegion();
            }
        }

        public bool? IppSecureQueueEnabled
        {
            get => ippSecureQueueEnabled;
            set => ippSecureQueueEnabled = value;
        }

        public string IppSecureQueueOptions
        {
            get => ippSecureQueueOptions;
            set => ippSecureQueueOptions = value;
        }

        public string InitialLocation
        {
            get => initialLocation;
            set => initialLocation = value;
        }

        public string InitialLocationName
        {
            get => initialLocationName;
            set => initialLocationName = value;
        }

        public bool? RefreshAgedPolicyOnPrint
        {
            get => refreshAgedPolicyOnPrint;
            set => refreshAgedPolicyOnPrint = value;
        }

        #endregion
        #region Product Line

        public PrintAgentType PrintAgentType
        {
            get => printAgentType;
            set => printAgentType = value;
        }

        public bool IsBlueprintOperatingMode()
        {
            // Exact, case-insensitive match: "BP" and "bp" match, "bps" does not. OpMode must be
            // non-null, because Regex.IsMatch throws on null input.
            return new Regex("^bp$", RegexOptions.IgnoreCase).IsMatch(OpMode);
        }

        public bool IsBlueprintServerlessOperatingMode()
        {
            // The same test for "bps". The two modes exclude each other, and any other value,
            // including "", matches neither.
            return new Regex("^bps$", RegexOptions.IgnoreCase).IsMatch(OpMode);
        }

        public bool IsPrintAgentInstalled
        {
            get => printAgentIsInstalled;
            // Only derived classes can set this flag; ClearUiValues resets it to false.
            protected set => printAgentIsInstalled = value;
        }

        public string DeploymentType
        {
            get
            {
                // Reads ProductLineVersion from Current, not from this instance. The checks run in
                // a fixed order, so a value containing both Desktop and PrintEngine counts as a
                // workstation, and one containing none of the four gives null.
                var hasDesktop = LocalConfig.Current.ProductLineVersion.Contains("Desktop");
                var hasPrintEngine = LocalConfig.Current.ProductLineVersion.Contains("PrintEngine");
                var hasWebWorkstation = LocalConfig.Current.ProductLineVersion.Contains("WebWorkstation");
                var hasWebServer = LocalConfig.Current.ProductLineVersion.Contains("WebServer");

                if (hasDesktop) return DeploymentType_Workstation;
                if (hasPrintEngine) return DeploymentType_PrintServer;
                if (hasWebWorkstation) return DeploymentType_Workstation;
                if (hasWebServer) return DeploymentType_PrintServer;
                return null;
            }
        }

        public string ApplicationDataPath { get; protected set; }

        public string BaseInstallPath { get; protected set; }

        /// <summary>
        /// Every path property is recomputed by InstallationDir on each read.
        /// </summary>
        public string LogsPath => InstallationDir("Debug");

        public string SettingsCachePath => InstallationDir("Tmp", "Registration");

        public string RegistrationPath => InstallationDir("Conf");

        public string OfflineJobsPath => InstallationDir("Jobs");

        public string UpdatesPath => InstallationDir("Updates");

        public string DeploymentPath => InstallationDir("Updates", "Incoming");

        public string UpdatesWorkingPath => InstallationDir("Updates", "Working");

        public string FendeNorInstallPath => InstallationDir("FendeNorInstall");

        public string AutomaticHrFileUploadPath => InstallationDir("HR", "IncomingFiles");

        public string AutomaticHrFileUploadFailedPath => InstallationDir("HR", "FailedFiles");

        public string AutomaticHrFileUploadSuccessPath => InstallationDir("HR", "ProcessedFiles");

        public Version CurrentVersion { get; protected set; }

        public bool IsPrintServer { get; protected set; }

        public int MaxBatchSize { get; protected set; }

        public bool ScheduledExportEnabled { get; protected set; }

        public bool MonitorDirectoryEnabled { get; protected set; }

        /// <summary>
        /// These virtual members do nothing or return false or null, and a derived class that does
        /// not override them gets these results.
        /// </summary>
        protected virtual void SaveIppSecureQueueOptions() { }
        protected virtual void SaveLocationSettings() { }
        protected virtual void SaveInstallationSettings() { }
        protected virtual void SavePolicySettings() { }

        public virtual void SaveServerDetails() { }
        public virtual void UpdatePublicApis(IList<Api> publicApis) { }
        public virtual void UpdateServerProtocolVersion() { }
        public virtual void ReadSystemProxySettings(string targetUrl) { }

        public virtual void GetFaultStatus(ref int faulted, ref string reason) { }

        public virtual bool MachineRequiresReboot() { return false; }
        public virtual bool AutomaticUpdateDisabled() { return false; }
        public virtual MemCache.Policy GetPolicyFromRegistry(string category) { return null; }
        public virtual bool DeferAgentRegistration() { return false; }
        public virtual bool IsVdiImage() { return false; }

        /// <summary>
        /// Builds host.domain from the IP global properties, trimming trailing dots and spaces from
        /// both parts. An empty host name falls back to Dns.GetHostName, and a host name that
        /// already contains the domain, ignoring case, is returned as is. Host "pc1" with domain
        /// "corp.local" gives "pc1.corp.local"; with an empty domain IndexOf returns 0, so the bare
        /// host name comes back.
        /// </summary>
        protected static string GetFullyQualifiedDomainName()
        {
            var properties = IPGlobalProperties.GetIPGlobalProperties();
            var ending = new[] { '.', ' ' };

            var hostname = properties.HostName.TrimEnd(ending);
            var domain = properties.DomainName.TrimEnd(ending);

            if (string.IsNullOrEmpty(hostname))
            {
                var localname = System.Net.Dns.GetHostName().TrimEnd(ending);
                return localname;
            }

            if (hostname.IndexOf(domain, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return hostname;
            }

            var fqdn = string.Format("{0}.{1}", hostname, domain);
            return fqdn;
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Returns null for null input, unlike the PublicApis setter, which turns null into an
        /// empty list. Empty entries and "all" or "none" in any case are dropped, and the rest are
        /// wrapped as Api objects: {"All", "Jobs", ""} gives a single Api named Jobs. Duplicates
        /// are kept.
        /// </summary>
        internal static IList<Api> ParsePublicApis(string[] publicApis)
        {
            if (publicApis == null)
            {
                return null;
            }

            var parsedPublicApis = publicApis
                .Where(api => !string.IsNullOrEmpty(api) && api.ToLower() != "all" && api.ToLower() != "none")
                .Select(api => new Api { Name = api })
                .ToList();
            return parsedPublicApis;
        }

        #endregion
    }
}
