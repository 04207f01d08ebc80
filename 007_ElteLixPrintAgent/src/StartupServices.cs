namespace ElteLix.PrintAgent
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.NetworkInformation;
    using ElteLix.Library;
    using ElteLix.PrintAgent.Contracts;
    using ElteLix.PrintAgent.Logging;

    /// <summary>Feature switches of the agent: the values under the agent's FeatureFlags key.</summary>
    public static class FeatureFlags
    {
        public const string KeyName = AgentRegistry.PrintAgentRegistryKey + "\\FeatureFlags";

        static IReadOnlyDictionary<string, bool> flags = new Dictionary<string, bool>();

        public static void ReloadFeatureFlags()
        {
            var loaded = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KeyName))
                    foreach (var name in key?.GetValueNames() ?? new string[0])
                        loaded[name] = Convert.ToInt32(key.GetValue(name)) != 0;
            }
            catch (Exception x) when (x is PlatformNotSupportedException || x is UnauthorizedAccessException || x is FormatException)
            {
                Logger.LogVerbose("Feature flags not read: {0}", x.Message);
            }
            flags = loaded;
        }

        public static bool IsEnabled(string name) => flags.TryGetValue(name, out var enabled) && enabled;
    }

    /// <summary>Keeps the agent's IP address details up to date; logs through the logger it is given.</summary>
    public static class IpUpdator
    {
        static ILogger parent;

        /// <summary>Logs through the logger from now on; returns the one used before (null: the host's).</summary>
        public static ILogger SetParent(ILogger logger)
        {
            var previous = parent;
            parent = logger;
            return previous;
        }
    }

    /// <summary>Finds the proxy the system uses to reach the agent's server.</summary>
    public static class ProxyDiscovery
    {
        public static void ReadSystemProxySettings()
        {
            LocalConfig.Instance.ReadSystemProxySettings(LocalConfig.Instance.ServerUrl);
        }
    }

    /// <summary>Audit trail of the agent's settings on FendeNor devices: each change of the settings is logged.</summary>
    public sealed class EventAuditing
    {
        public static EventAuditing Instance { get; } = new EventAuditing();

        bool started;

        public void StartEventProcessing()
        {
            if (started) return;
            started = true;
            SettingsManager.Instance.SettingsChanged += (sender, e) =>
                Logger.Log("[Audit] Settings changed, updated {0}", SettingsManager.Instance.SettingsUpdatedTime);
        }
    }

    /// <summary>The symmetric key the agent last received, cached in the settings cache folder.</summary>
    public static class SymmetricKeyService
    {
        static string CacheFile => Path.Combine(LocalConfig.Instance.SettingsCachePath, "SymmetricKey.bin");

        /// <summary>The cached key, or null when there is none.</summary>
        public static byte[] LoadKeys()
        {
            return File.Exists(CacheFile) ? File.ReadAllBytes(CacheFile) : null;
        }
    }

    /// <summary>Looks for known issues of the machine at start (a fault recorded by the agent, a pending reboot) and logs them.</summary>
    public static class IssueCapturing
    {
        public static void Capture()
        {
            var config = LocalConfig.Instance;
            if (RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.AgentFaultReason) != null)
            {
                int faulted = 0;
                string reason = null;
                config.GetFaultStatus(ref faulted, ref reason);
                if (faulted != 0)
                    Logger.LogWarning("Issue: the agent is faulted: {0}", reason);
            }
            if (config.MachineRequiresReboot())
                Logger.LogWarning("Issue: the machine must be restarted");
        }
    }

    /// <summary>Watches the network: when it comes back, the settings are refreshed.</summary>
    public sealed class MachineStateMonitoring
    {
        public static MachineStateMonitoring Instance { get; } = new MachineStateMonitoring();

        bool started;

        public void Start()
        {
            if (started) return;
            started = true;
            NetworkChange.NetworkAvailabilityChanged += (sender, e) =>
            {
                Logger.Log("Network {0}", e.IsAvailable ? "available" : "not available");
                if (e.IsAvailable)
                    SettingsManager.Instance.RefreshSettingsNow();
            };
        }
    }

    /// <summary>
    /// The start's settings bag on a VDI image: besides holding the settings it records them in a table of
    /// the agent's registry key (Vdi\&lt;table&gt;).
    /// </summary>
    public class VdiKeyValueLogger : SettingsBag
    {
        public string TableName { get; private set; }

        public void ResetTableName(string tableName)
        {
            TableName = tableName;
            var key = AgentRegistry.PrintAgentRegistryKey + "\\Vdi\\" + tableName;
            foreach (var pair in this)
                RegistryOperations.WriteRegistryKey(key, pair.Key, (object)pair.Value);
        }
    }

    /// <summary>
    /// The settings bag the start hands to Initialize: names compared without case, a missing name reads as null.
    /// </summary>
    public class SettingsBag : Dictionary<string, string>, IDictionary<string, string>
    {
        public SettingsBag() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        string IDictionary<string, string>.this[string key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => this[key] = value;
        }

        /// <summary>The "name=value" lines of an INI file, sections ignored.</summary>
        public void ReadIniFile(string path)
        {
            if (!File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path))
            {
                var at = line.IndexOf('=');
                if (at > 0 && !line.TrimStart().StartsWith(";"))
                    this[line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim();
            }
        }
    }

    /// <summary>Helpers of the agent for VDI machines and its mode.</summary>
    public static class Utilities
    {
        /// <summary>The mode the agent runs in on a user's machine.</summary>
        public static RunningAs AgentMode => RunningAs.Workstation;

        /// <summary>Sets up the tables the VDI session transfer reads (the agent's Vdi key).</summary>
        public static void SetupVdiWorkaroundOnTargetDevice()
        {
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey + "\\Vdi", "TargetDevice", (object)Environment.MachineName);
        }

        public static void ForceVdiRegistyKeyOnTarget()
        {
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, "IS_VDI_APP", (object)"TRUE");
        }
    }

    /// <summary>The machine's identity for the server: its machine GUID, prepared and stored at start.</summary>
    public static class MachineId
    {
        public static Guid Value { get; private set; }

        public static void Initialize()
        {
            Value = LocalConfig.Instance.PrepareMachineGuid(null, true);
            if (RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, "MachineIdCreationTime") == null)
                RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, "MachineIdCreationTime", (object)DateTime.UtcNow.ToString("o"));
        }
    }

    /// <summary>Whether the managed device complies: updates on and no reboot pending; logged at start.</summary>
    public static class DeviceComplianceProcessor
    {
        public static bool Compliant { get; private set; }

        public static void Initialize()
        {
            var config = LocalConfig.Instance;
            Compliant = !config.AutomaticUpdateDisabled() && !config.MachineRequiresReboot();
            Logger.Log("Device compliance: {0}", Compliant ? "compliant" : "not compliant");
        }
    }

    /// <summary>Remediation tasks left by an update: packages in Updates\Incoming wait to be applied.</summary>
    public static class RemediationTaskCheckProcessor
    {
        public static void Initialize()
        {
            var pending = Directory.GetFiles(LocalConfig.Instance.DeploymentPath);
            if (pending.Length > 0)
                Logger.LogWarning("{0} update packages wait in {1}", pending.Length, LocalConfig.Instance.DeploymentPath);
        }
    }

    /// <summary>Hands the agent's device settings to the print tracker on a user's machine (its registry key).</summary>
    public static class AgentDeviceSettings
    {
        public static void Initialize()
        {
            var key = AgentRegistry.PrintAgentRegistryKey + "\\PrintTracker";
            RegistryOperations.WriteRegistryKey(key, RegValue.Server, (object)LocalConfig.Instance.ServerUrl);
            RegistryOperations.WriteDWordRegistryKey(key, RegValue.PrintServer, (int)LocalConfig.Instance.RunningAs);
        }
    }

    public static class PrintAgentGuiConstants
    {
        public const string FileName = "PrintAgentGui.exe";
    }
}

namespace ElteLix.PrintAgent.Interop
{
    using System;

    /// <summary>Notifications to the interop (COM) clients of the agent; no client in this version listens, so they are logged.</summary>
    public static class Notifications
    {
        public static void DeviceStatusChanged(DateTime time) => Log.Verbose("device status changed at {0:o}", time);
    }
}
