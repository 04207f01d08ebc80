using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;

using ElteLix.Library;
using ElteLix.Library.CipherOps;
using ElteLix.PrintAgent.Communication;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Logging;

namespace ElteLix.PrintAgent
{
    /// <summary>
    /// The agent's settings as the start and the installer give them, kept in the registry under the agent key.
    /// </summary>
    public abstract partial class LocalConfig
    {
        public const string CustomerKeyExampleFile = "CustomerKey.example.bin";
        const string ConfigVersionValue = "ConfigVersion";

        /// <summary>The machine's configuration, read from the registry on first use.</summary>
        public static LocalConfig Instance
        {
            get
            {
                if (current == null)
                {
                    var config = new LocalConfigImpl();
                    config.Load();
                    current = config;
                }
                return current;
            }
        }

        /// <summary>Set once tracing is set up by Initialise.</summary>
        public bool Initialized { get; protected set; }

        /// <summary>
        /// The configuration was written by another version of the agent (its config version differs), so the
        /// configuration must be closed off with the current version.
        /// </summary>
        public bool HasClosure
        {
            get
            {
                var stored = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, ConfigVersionValue)?.ToString();
                return stored != null && stored != CurrentVersion?.ToString();
            }
        }

        public void SaveConfigVersion() =>
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, ConfigVersionValue, CurrentVersion.ToString());

        #region Start parameters

        public string PrintAgentPath { get; set; }
        public string SettingFileParameter { get; set; }
        public RunningAs RunningAs { get; set; }
        public bool AskForPrompts { get; set; }
        public string Language { get; set; }
        public string ReportingLocation { get; set; }
        public bool SeamlessSslMode { get; set; }
        public bool DisablePublicApis { get; set; }
        public int NetworkLevel { get; set; }
        public string NetworkName { get; set; }
        public ProxyOptionEnum ProxyOption { get; set; }
        public IppSecureQueueOption ippSecureQueueOption;
        public bool IsInterruptsEnabled { get; set; }
        public string SilentMode { get; set; }
        public string PreservePrintBatchId { get; set; }
        public string PolicyCategory { get; set; }
        public string DefaultPolicyCodeReader { get; set; }
        public string DefaultPolicyServerConnection { get; set; }
        public string DefaultPolicyStage { get; set; }
        public string DefaultPolicyTimeout { get; set; }
        public string DefaultPolicyUserInfo1 { get; set; }
        public string DefaultPolicyUserInfo2 { get; set; }
        public string DefaultPolicyUserInfo3 { get; set; }
        public string DefaultPolicyUserInfo4 { get; set; }
        public string DefaultPolicyUserInfo5 { get; set; }
        public bool CloseSuspendedPolicyCcidWindow { get; set; }
        public bool EnableDateFormatSupport { get; set; }

        string proxyAddress;
        int proxyPort;

        /// <summary>Host of the custom proxy; with the port it makes the proxy URL.</summary>
        public string ProxyAddress
        {
            get => proxyAddress;
            set { proxyAddress = value; UpdateProxyUrl(); }
        }

        public int ProxyPort
        {
            get => proxyPort;
            set { proxyPort = value; UpdateProxyUrl(); }
        }

        void UpdateProxyUrl() =>
            ProxyUrl = string.IsNullOrEmpty(proxyAddress) ? null : new UriBuilder(Uri.UriSchemeHttp, proxyAddress, proxyPort > 0 ? proxyPort : 80).Uri;

        /// <summary>Writes every start parameter to the registry.</summary>
        public void SaveAll()
        {
            SaveOperatingMode();
            SaveServerUrl();
            SaveFendeNorerName();
            SaveDefaultDataPrivacyRegion();
            SaveProxySettings();
            SaveServerProtocolVersion();
            SavePublicApis();
            SaveCustomizedDomain();
            SaveIppSecureQueueOptions();
            SaveLocationSettings();
            SaveInstallationSettings();
            SavePolicySettings();
        }

        #endregion

        #region Machine

        /// <summary>The proxy the agent reaches its server through (the system's, read by ReadSystemProxySettings).</summary>
        public IWebProxy PrintAgentProxy { get; set; }

        /// <summary>Name of the printer the secure printer is linked to: the secure printer name.</summary>
        public string GroupLinkedPrinterName => FendeNorerName;

        /// <summary>Key of the values the agent keeps encrypted: the machine GUID.</summary>
        public string PrintAgentEncrytionKey => PrepareMachineGuid().ToString("N");

        public static bool IsImageLayeringEnabled =>
            Convert.ToInt32(RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, "ImageLayering", 0)) != 0;

        /// <summary>Whether the machine type may be set in the registry instead of being detected.</summary>
        public static bool IsOverrideSupported =>
            RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.OverrideMachineTypeDetection) != null;

        /// <summary>Random key of the installation (from the setup parameters; never stored).</summary>
        public static byte[] RandomSecureKey { get; set; }

        public bool IsVdiPrintTrackerSupported => IsVdiImage();

        public bool IsSecureWindowsStation =>
            Convert.ToInt32(RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, "SecureWindowsStation", 0)) != 0;

        public string ProductLineVersion =>
            RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, "ProductLine", "Desktop").ToString();

        public int ServerPort =>
            Convert.ToInt32(RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, "ServerPort", 9100));

        public bool DeferStreamJobPosting =>
            Convert.ToInt32(RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, "DeferStreamJobPosting", 0)) != 0;

        public bool FileLoggingWhenPrintserverRegistered =>
            Convert.ToInt32(RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, "FileLoggingWhenPrintserverRegistered", 0)) != 0;

        public string RegisteredRegionName => GetRegisteredRegion();

        /// <summary>Size at which the log file is archived and started again (registry, default 10 MB).</summary>
        public long LogRotationSizeInBytes =>
            Convert.ToInt64(RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, "LogRotationSizeInBytes", 10 * 1024 * 1024));

        /// <summary>The decrypted proxy password is handed to the print tracker (VDI), encrypted under its key.</summary>
        public void NotifyProxyServerPassword()
        {
            if (string.IsNullOrEmpty(ProxyPassword)) return;
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey + "\\PrintTracker", RegValue.ProxyPassword,
                CryptographyModule.Encrypt(ProxyPassword, PrintAgentEncrytionKey));
        }

        protected void InitialiseTracing()
        {
            Directory.CreateDirectory(LogsPath);
            Logger.InitializeDefaultLogging(Branding.PrintAgentServiceName, LogsPath);
            Initialized = true;
        }

        /// <summary>The proxy the system uses for the URL, or null when it goes direct.</summary>
        protected static IWebProxy GetSystemProxySettings(string targetUrl)
        {
            var system = WebRequest.GetSystemWebProxy();
            if (string.IsNullOrEmpty(targetUrl) || !Uri.TryCreate(targetUrl, UriKind.Absolute, out var target))
                return system;
            return system.IsBypassed(target) ? null : new WebProxy(system.GetProxy(target)) { Credentials = CredentialCache.DefaultNetworkCredentials };
        }

        #endregion

        #region Registration

        public string CustomerId => RegistrationValue("CustomerId");
        public string SiteId => RegistrationValue("SiteId");
        public string CustomerKey => RegistrationValue("CustomerKey");
        public string CustomerName => RegistrationValue("CustomerName");
        public string MpsUrl => RegistrationValue("MpsUrl");

        static string RegistrationValue(string name) =>
            RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey + "\\Registration", name)?.ToString();

        public LanguageResource LanguageResource { get; } = new LanguageResource();

        #endregion

        #region Folders

        public string InstallationDir(params string[] parts)
        {
            var path = Path.Combine(BaseInstallPath ?? AppContext.BaseDirectory, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        public string ImagePath => BaseInstallPath;
        public string ConfigurationPath => InstallationDir("Conf");
        public string PublicApisPath => Path.Combine(RegistrationPath, "PublicApis.xml");
        public string SetupIniFile => Path.Combine(RegistrationPath, "Setup.ini");
        public string InjectorUpdateControlFile => Path.Combine(UpdatesPath, "InjectorUpdate.ctl");
        public string MasterDataPath => InstallationDir("Conf", "MasterData");
        public string SapMasterDataPath => Path.Combine(MasterDataPath, "SapMasterData.ini");
        public string SpoolQueueTrackerUploadPath => InstallationDir("SpoolQueueTracker", "Upload");
        public string SpoolQueueTrackerIppUploadPath => InstallationDir("SpoolQueueTracker", "IppUpload");

        #endregion

        /// <summary>
        /// Reads the folders, the version and the stored values. The install folder is the registry's
        /// "InstallDir", else the program's folder; the operating mode ("bp", "bps", else cloud) is "OperatingMode".
        /// </summary>
        void Load()
        {
            var key = AgentRegistry.PrintAgentRegistryKey;
            BaseInstallPath = RegistryOperations.ReadRegistryValue(key, "InstallDir")?.ToString() ?? AppContext.BaseDirectory;
            ApplicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElteLix");
            CurrentVersion = typeof(LocalConfig).Assembly.GetName().Version;

            operatingMode = RegistryOperations.ReadRegistryValue(key, "OperatingMode", string.Empty).ToString();
            serverUrl = RegistryOperations.ReadRegistryValue(key, RegValue.Server)?.ToString();
            fendeNorerName = RegistryOperations.ReadRegistryValue(key, RegValue.FendeNorerName)?.ToString();
            customizedDomain = RegistryOperations.ReadRegistryValue(key, RegValue.CustomDomain)?.ToString();
            defaultDataPrivacyRegion = RegistryOperations.ReadRegistryValue(key, RegValue.DefaultDataPrivacyRegion)?.ToString();
            Enum.TryParse(RegistryOperations.ReadRegistryValue(key, RegValue.ServerProtocolVersion)?.ToString(), out communicationProtocolVersion);
            RunningAs = (RunningAs)Convert.ToInt32(RegistryOperations.ReadRegistryValue(key, RegValue.PrintServer, 0));
            IsPrintServer = RunningAs == RunningAs.PrintServer;
            DisablePublicApis = Convert.ToInt32(RegistryOperations.ReadRegistryValue(key, RegValue.PublicApiSettings, 1)) == 0;
            proxyAddress = RegistryOperations.ReadRegistryValue(key, RegValue.ProxyAddress)?.ToString();
            proxyPort = Convert.ToInt32(RegistryOperations.ReadRegistryValue(key, RegValue.ProxyPort, 0));
            proxyUsername = RegistryOperations.ReadRegistryValue(key, RegValue.ProxyUsername)?.ToString();
            var password = RegistryOperations.ReadRegistryValue(key, RegValue.ProxyPassword)?.ToString();
            try
            {
                proxyPassword = string.IsNullOrEmpty(password) ? null : CryptographyModule.Decrypt(password, PrintAgentEncrytionKey);
            }
            catch (Exception x) when (x is FormatException || x is System.Security.Cryptography.CryptographicException)
            {
                Logger.Warning("The stored proxy password cannot be read: {0}", x.Message);
            }
            proxyUrl = string.IsNullOrEmpty(proxyAddress) ? null : new UriBuilder(Uri.UriSchemeHttp, proxyAddress, proxyPort > 0 ? proxyPort : 80).Uri;
            ippSecureQueueOption = (IppSecureQueueOption)Convert.ToInt32(RegistryOperations.ReadRegistryValue(key, RegValue.IppSecureQueueOptions, 0));
            IsInterruptsEnabled = Convert.ToInt32(RegistryOperations.ReadRegistryValue(key, RegValue.IppSecureEnableInterrupts, 0)) != 0;
            CloseSuspendedPolicyCcidWindow = Convert.ToInt32(RegistryOperations.ReadRegistryValue(key, RegValue.CloseSuspendedPolicyCcidWindow, 0)) != 0;
            NetworkLevel = Convert.ToInt32(RegistryOperations.ReadRegistryValue(key, @"Location\NetworkLevel", 0));
            NetworkName = RegistryOperations.ReadRegistryValue(key, @"Location\NetworkName")?.ToString();
        }
    }

    public enum ProxyOptionEnum
    {
        NoProxy = 0,
        UseProxyOsSetting = 1,
        UseCustomSettings = 2,
    }

    public enum IppSecureQueueOption
    {
        Disabled = 0,
        Enabled = 1,
    }

    public static class ProxyOsSettingOption
    {
        /// <summary>Stored as the proxy setting: the agent's own proxy values below apply.</summary>
        public const string LocalProxySettingsString = "LocalProxySettings";

        /// <summary>Stored as the password when the system's proxy (and its credentials) are used.</summary>
        public const string AutomaticPassword = "<automatic>";
    }

    /// <summary>
    /// The agent's message texts by name; a name it does not know is given back as it is.
    /// </summary>
    public sealed class LanguageResource
    {
        static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            ["serverProblem"] = "There is a problem reaching the server.",
            ["internetLostCommunication"] = "The connection to the internet has been lost.",
        };

        public string getString(string name) => Texts.TryGetValue(name, out var text) ? text : name;
    }

    /// <summary>
    /// A print policy: the category and the values a policy prompt uses.
    /// </summary>
    public static partial class MemCache
    {
        public class Policy
        {
            public string Category { get; set; }
            public string[] CodeReaders { get; private set; }
            public string ServerConnection { get; private set; }
            public string Stage { get; private set; }
            public string Timeout { get; private set; }
            public string[] UserInfo { get; } = new string[5];

            public void UsePolicyCodeReader(string[] readers) => CodeReaders = readers;
            public void UsePolicyServerConnection(string connection) => ServerConnection = connection;
            public void UsePolicyStage(string stage) => Stage = stage;
            public void UsePolicyTimeout(string timeout) => Timeout = timeout;
            public void UsePolicyUserInfo1(string value) => UserInfo[0] = value;
            public void UsePolicyUserInfo2(string value) => UserInfo[1] = value;
            public void UsePolicyUserInfo3(string value) => UserInfo[2] = value;
            public void UsePolicyUserInfo4(string value) => UserInfo[3] = value;
            public void UsePolicyUserInfo5(string value) => UserInfo[4] = value;
        }
    }
}
