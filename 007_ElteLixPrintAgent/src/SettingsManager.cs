namespace ElteLix.PrintAgent
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Threading;
    using ElteLix.PrintAgent.Communication;
    using ElteLix.PrintAgent.Contracts.AgentSettings;
    using ElteLix.PrintAgent.Logging;
    using ElteLix.PrintAgent.Registration;

    /// <summary>
    /// The agent settings: loaded from the server, cached in the settings cache folder, and the defaults
    /// until either has been read.
    /// </summary>
    public sealed class SettingsManager : ISettingsManager
    {
        public enum SettingType
        {
            Agent,
            Default,
        }

        static readonly SettingsManager instance = new SettingsManager();
        static readonly TimeSpan RefreshPeriod = TimeSpan.FromHours(1);

        Settings settings;
        Timer refreshTimer;

        public static SettingsManager Instance => instance;

        /// <summary>The current settings; the defaults until settings have been loaded.</summary>
        public static Settings Settings => instance.settings ?? instance.DefaultSettings;

        Settings ISettingsManager.Settings => Settings;

        public event EventHandler SettingsChanged;

        public bool SettingsLoaded => settings != null;

        public DateTime? SettingsUpdatedTime { get; private set; }

        public Settings DefaultSettings => Settings.Default();

        static string CacheFile => Path.Combine(LocalConfig.Current.SettingsCachePath, "Settings.xml");

        /// <summary>
        /// Jobs are posted only while the agent's site is registered (its customer key is loaded); until then
        /// they are saved for later.
        /// </summary>
        public static bool IsRegisteredWithPrintServer()
        {
            var registration = AgentRegistration.GetDefaultAgentRegistration();
            if (!registration.IsRegistered)
                registration.LoadKeys();
            return registration.IsRegistered;
        }

        /// <summary>Takes the secure printer name the FendeNor service holds for the certificate.</summary>
        public static void UpdateFendeNorerInfo(string certificateId)
        {
            try
            {
                var name = FendeNorService.InstanceOrNull(isCloudBackendEnabledOnDefault: true)?.GetFendeNorerName(certificateId);
                if (name != null)
                    Settings.Blueprint.FendeNorerName = name;
            }
            catch (Exception x)
            {
                Logger.Warning("Could not get the secure printer name for certificate {0}: {1}", certificateId, x.Message);
            }
        }

        /// <summary>Loads the cached settings and refreshes them from the server now and then every hour.</summary>
        public void StartSettingsRefresh()
        {
            if (settings == null && File.Exists(CacheFile))
                Apply(Read(File.ReadAllText(CacheFile)), DateTime.MinValue);
            refreshTimer?.Dispose();
            refreshTimer = new Timer(_ => RefreshSettings(), null, TimeSpan.Zero, RefreshPeriod);
        }

        public void RefreshSettingsNow() => RefreshSettings();

        public void RefreshSettings()
        {
            try
            {
                var beacon = BeaconService.InstanceOrNull();
                var loaded = beacon?.GetSettings();
                if (loaded == null) return;
                Directory.CreateDirectory(LocalConfig.Current.SettingsCachePath);
                File.WriteAllText(CacheFile, BeaconService.Serialize(loaded));
                Apply(loaded, DateTime.UtcNow);
            }
            catch (Exception x)
            {
                Logger.Warning("Settings refresh failed: {0}", x.Message);
            }
        }

        /// <summary>Settings from the web app (XML), taken as the server's and cached.</summary>
        public void PutSettingsFromWebApp(string settingsXml)
        {
            var loaded = Read(settingsXml);
            Directory.CreateDirectory(LocalConfig.Current.SettingsCachePath);
            File.WriteAllText(CacheFile, settingsXml);
            Apply(loaded, DateTime.UtcNow);
        }

        public void InvalidateSettingsCache()
        {
            if (File.Exists(CacheFile)) File.Delete(CacheFile);
            settings = null;
            SettingsUpdatedTime = null;
        }

        public string GetSettings(SettingType settingType) =>
            BeaconService.Serialize(settingType == SettingType.Default ? DefaultSettings : Settings);

        void Apply(Settings loaded, DateTime updated)
        {
            var defaults = Settings.Default();
            loaded.Blueprint = loaded.Blueprint ?? defaults.Blueprint;
            loaded.Filtering = loaded.Filtering ?? defaults.Filtering;
            loaded.PolicyChange = loaded.PolicyChange ?? defaults.PolicyChange;
            if (loaded.HeldJobPostingTimeOut <= 0) loaded.HeldJobPostingTimeOut = defaults.HeldJobPostingTimeOut;
            settings = loaded;
            SettingsUpdatedTime = updated == DateTime.MinValue ? (DateTime?)null : updated;
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        static Settings Read(string xml) => BeaconService.Deserialize<Settings>(xml);
    }

    /// <summary>
    /// The information protection (the rules for trimming posted jobs) of the agent's settings.
    /// </summary>
    public sealed class InformationProtectionManager : IInformationProtectionManager
    {
        public static IInformationProtectionManager Instance { get; } = new InformationProtectionManager();

        public InformationProtection GetInformationProtection(string regionCode) =>
            SettingsManager.Settings.Filtering?.InformationProtection ?? SettingsManager.Settings.InformationProtection;

        public InformationProtection ResolveInformationProtection(Contracts.User user, bool mayTriggerUserLogin) =>
            GetInformationProtection(LocalConfig.Current.RegisteredRegionName);

        /// <summary>Aged policies are refreshed with the settings before a print is posted.</summary>
        public void RefreshPolicy(string userName, string deviceName)
        {
            Logger.LogVerbose("Refreshing policy for {0} on {1}", userName, deviceName);
            SettingsManager.Instance.RefreshSettingsNow();
        }
    }
}
