/*
 * Windows side of the agent's local configuration. Each Save override writes one group of settings
 * as values under the agent's registry key, and the Get and read methods turn registry values back
 * into typed results. A static constructor fixes the VDI image state once per process from a
 * recorded base image computer name. The proxy password is encrypted with the instance's key
 * before it is stored. Several readers pass the raw registry object through Convert, so a null
 * read becomes 0, false or an empty string rather than an exception.
 */
namespace ElteLix.PrintAgent
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Permissions;
    using ElteLix.PrintAgent.Contracts;
    using ElteLix.Library;
    using ElteLix.Library.CipherOps;
    using ElteLix.PrintAgent.Logging;
    using Microsoft.Win32;

    public sealed class LocalConfigImpl : LocalConfig
    {
        /// <summary>
        /// True only when the recorded base image name equals this machine's name, compared
        /// case-insensitively.
        /// </summary>
        private static readonly bool isVdiBaseImage;
        /// <summary>
        /// True whenever any base image name is recorded, on the base machine and on every machine
        /// carrying the same value.
        /// </summary>
        private static readonly bool isVdiImage;

        /// <summary>
        /// Runs once per process before first use, so a change to the base image name in the
        /// registry is only seen after a restart.
        /// </summary>
        static LocalConfigImpl()
        {
            var baseImageNameObj = RegistryOperations.ReadRegistryValue("SOFTWARE\\ElteLix\\PrintAgent\\PrintTracker", "BaseImageComputerName");
            var baseImageName = baseImageNameObj?.ToString();

            isVdiImage = !string.IsNullOrEmpty(baseImageName);
            // Example: recorded name "IMG01" on a machine named "img01" makes both flags true, so
            // IsVdiImage returns false; on a machine named "VDI-22" only isVdiImage is true, so it
            // returns true.
            isVdiBaseImage = isVdiImage && string.Equals(System.Environment.MachineName, baseImageName, StringComparison.OrdinalIgnoreCase);
        }

        public LocalConfigImpl()
        {
        }

        public override void Initialise()
        {
            InitialiseTracing();
        }

        /// <summary>
        /// Any failure from GetSystemProxySettings is logged and leaves PrintAgentProxy null, so
        /// callers see no proxy instead of an exception.
        /// </summary>
        public override void ReadSystemProxySettings(string targetUrl)
        {
            try
            {
                this.PrintAgentProxy = GetSystemProxySettings(targetUrl);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
                this.PrintAgentProxy = null;
            }
        }

        /// <summary>
        /// Registration stays deferred while MachineIdCreationTime is missing or empty. Once any
        /// non-empty value is stored, this returns false.
        /// </summary>
        public override bool DeferAgentRegistration()
        {
            // return false if "MachineIdCreationTime" exists
            var result = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, "MachineIdCreationTime");
            return string.IsNullOrEmpty(result?.ToString());
        }

        public override bool IsVdiImage()
        {
            // Only machines that carry a base image name and are not that base machine count as
            // VDI images.
            return isVdiImage && !isVdiBaseImage;
        }

        protected override void SaveOperatingMode()
        {
            // The operating mode is stored as the integer value of its enum.
            RegistryOperations.WriteDWordRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.PrintServer, (int) this.RunningAs);
        }

        protected override void SaveServerUrl()
        {
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.Server, this.ServerUrl);
        }
        protected override void SaveCustomizedDomain()
        {
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.CustomDomain, this.CustomizedDomain);
        }

        protected override void SaveServerProtocolVersion()
        {
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.ServerProtocolVersion, this.ServerProtocolVersion);
        }

        protected override void SaveFendeNorerName()
        {
            // Only the GroupLinkedPrinterName write is checked; the FendeNorerName result is
            // ignored.
            bool result;
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.FendeNorerName, this.FendeNorerName);
            result = RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.GroupLinkedPrinterName, this.GroupLinkedPrinterName);
            if(!result)
            {
                Logger.Warning("Failed to write GroupLinkedPrinterName to {0}\\{1}", AgentRegistry.PrintAgentRegistryKey, RegValue.GroupLinkedPrinterName);
            }
        }

        protected override void SaveDefaultDataPrivacyRegion()
        {
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultDataPrivacyRegion, this.DefaultDataPrivacyRegion);
        }

        /// <summary>
        /// ProxySetting is always written as the local proxy settings string, whatever ProxyOption
        /// holds. Address, port and user name are written as they are, even when empty.
        /// </summary>
        protected override void SaveProxySettings()
        {
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.ProxySetting, ProxyOsSettingOption.LocalProxySettingsString);
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.ProxyAddress, this.ProxyAddress);
            RegistryOperations.WriteDWordRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.ProxyPort, this.ProxyPort);
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.ProxyUsername, this.ProxyUsername);
            // With the OS proxy option the stored password is replaced by the automatic
            // placeholder, so the write below always happens in that mode. Setting it saves again,
            // which then finds the placeholder in place.
            if (ProxyOption == ProxyOptionEnum.UseProxyOsSetting && this.ProxyPassword != ProxyOsSettingOption.AutomaticPassword)
            {
                this.ProxyPassword = ProxyOsSettingOption.AutomaticPassword;
            }
            // An empty password skips the write, so any encrypted value already stored stays in
            // place.
            if (!string.IsNullOrEmpty(this.ProxyPassword))
            {
                // Encrypted with the instance's PrintAgentEncrytionKey, so only cipher text
                // reaches the registry and reading it back needs the same key.
                var encryptedString = CryptographyModule.Encrypt(this.ProxyPassword, this.PrintAgentEncrytionKey);
                RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.ProxyPassword, encryptedString);
            }                      
        }

        protected override void SavePublicApis()
        {
            // Ensure IniParameter "DisablePublicApis" is deleted, because the value in the ini file, for backward compatibility reason
            RegistryOperations.RemoveKeyValue(AgentRegistry.PrintAgentRegistryKey, RegValue.IniParameterDisablePublicApis);
            // The stored DWORD is the inverse of the flag: 1 means public APIs are enabled and 0
            // means disabled.
            RegistryOperations.WriteDWordRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.PublicApiSettings, DisablePublicApis ? 0 :1);
        }

        protected override void SaveIppSecureQueueOptions()
        {
            RegistryOperations.WriteDWordRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.IppSecureQueueOptions, (int)this.ippSecureQueueOption);
        }

        protected override void SaveLocationSettings()
        {
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, @"Location\NetworkLevel", this.NetworkLevel);
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, @"Location\NetworkName", this.NetworkName);
        }

        protected override void SavePolicySettings()
        {
            // Booleans become DWORD 1 or 0. The default policy fields are saved as strings under
            // the same value names that GetPolicyFromRegistry reads back.
            RegistryOperations.WriteDWordRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.IppSecureEnableInterrupts, this.IsInterruptsEnabled ? 1 : 0);
            RegistryOperations.WriteDWordRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.CloseSuspendedPolicyCcidWindow, this.CloseSuspendedPolicyCcidWindow ? 1 : 0);
            RegistryOperations.WriteStringRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyCodeReader, this.DefaultPolicyCodeReader);
            RegistryOperations.WriteStringRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyServerConnection, this.DefaultPolicyServerConnection);
            RegistryOperations.WriteStringRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyStage, this.DefaultPolicyStage);
            RegistryOperations.WriteStringRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyTimeout, this.DefaultPolicyTimeout);
            RegistryOperations.WriteStringRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyUserInfo1, this.DefaultPolicyUserInfo1);
            RegistryOperations.WriteStringRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyUserInfo2, this.DefaultPolicyUserInfo2);
            RegistryOperations.WriteStringRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyUserInfo3, this.DefaultPolicyUserInfo3);
            RegistryOperations.WriteStringRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyUserInfo4, this.DefaultPolicyUserInfo4);
            RegistryOperations.WriteStringRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyUserInfo5, this.DefaultPolicyUserInfo5);
        }

        /// <summary>
        /// A null from AgentRegistry becomes Guid.Empty, so callers receive Guid.Empty instead of
        /// null when no id is available.
        /// </summary>
        public override Guid PrepareMachineGuid(string salt = null, bool writeBack = false)
        {
            // This operation is delegated to AgentRegistry; LocalConfig keeps this function as well.
            return AgentRegistry.PrepareMachineGuid(salt, writeBack) ?? Guid.Empty;
        }

        public override DateTime? GetLastJobPostedTime()
        {
            // DateTime.UtcNow is passed as the fallback for a missing value, and the value is
            // parsed with the current culture, the same culture SetLastJobPostedTime formats with.
            var value = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.LastJobPostedTime, DateTime.UtcNow).ToString();
            // The TryParse result is ignored. A value that does not parse leaves result at
            // DateTime.MinValue, which is returned instead of null.
            DateTime.TryParse(value, out var result);
            return result;
        }

        public override void SetLastJobPostedTime(DateTime value)
        {
            // Stored as text in the current culture's default format, so a culture change between
            // writing and reading can make the later parse fail.
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, RegValue.LastJobPostedTime, value.ToString());
        }

        public override void GetFaultStatus(ref int faulted, ref string reason)
        {
            var faultValue = RegistryOperations.ReadRegistryValue(
                AgentRegistry.PrintAgentRegistryKey,
                RegValue.AgentFaulted);

            // A null read converts to 0, which callers get as not faulted.
            faulted = Convert.ToInt32(faultValue);

            // A missing reason reads as empty.
            reason = Convert.ToString(RegistryOperations.ReadRegistryValue(
                AgentRegistry.PrintAgentRegistryKey,
                RegValue.AgentFaultReason));
        }

        public override bool MachineRequiresReboot()
        {
            var rebootValue = RegistryOperations.ReadRegistryValue(
                AgentRegistry.PrintAgentRegistryKey,
                RegValue.RequiresReboot);

            // Any nonzero stored integer means a reboot is required, and a null read converts to 0
            // and so gives false.
            return Convert.ToBoolean(Convert.ToInt32(rebootValue));
        }

        public override bool AutomaticUpdateDisabled()
        {
            var autoUpdateStatus = RegistryOperations.ReadRegistryValue(
                AgentRegistry.PrintAgentRegistryKey,
                RegValue.AgentUpdateCheckEnabled);

            const int DISABLED = 0;
            // A null read also converts to 0, so a missing value counts as disabled, the same as
            // an explicit 0.
            return Convert.ToInt32(autoUpdateStatus) == DISABLED;
        }

        /// <summary>
        /// Matching is done on the lowercased category. The idle and login categories get a policy
        /// with every field empty and no code reader. Any other category reads the nine stored
        /// defaults and is tagged NotificationStart.
        /// </summary>
        public override MemCache.Policy GetPolicyFromRegistry(string category)
        {
            string reader = string.Empty;
            string connection = string.Empty;
            string stage = string.Empty;
            string timeout = string.Empty;
            string userInfo1 = string.Empty;
            string userInfo2 = string.Empty;
            string userInfo3 = string.Empty;
            string userInfo4 = string.Empty;
            string userInfo5 = string.Empty;

            var policy = new MemCache.Policy();
            switch (category.ToLower())
            {
                case Contracts.PolicyCategory.IdleStart:
                    break;
                case Contracts.PolicyCategory.LoginStart:
                    break;
                default:
                    // Get default policy values from Registry
                    reader = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyCodeReader).ToString();
                    connection = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyServerConnection).ToString();
                    stage = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyStage).ToString();
                    timeout = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyTimeout).ToString();
                    userInfo1 = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyUserInfo1).ToString();
                    userInfo2 = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyUserInfo2).ToString();
                    userInfo3 = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyUserInfo3).ToString();
                    userInfo4 = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyUserInfo4).ToString();
                    userInfo5 = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.DefaultPolicyUserInfo5).ToString();
                    policy.Category = Contracts.PolicyCategory.NotificationStart;
                    break;
            }

            // An empty reader becomes a null array rather than an array holding one empty string.
            var readers = string.IsNullOrEmpty(reader) ? null : new[] { reader };
            policy.UsePolicyCodeReader(readers);
            policy.UsePolicyServerConnection(connection);
            policy.UsePolicyStage(stage);
            policy.UsePolicyTimeout(timeout);
            policy.UsePolicyUserInfo1(userInfo1);
            policy.UsePolicyUserInfo2(userInfo2);
            policy.UsePolicyUserInfo3(userInfo3);
            policy.UsePolicyUserInfo4(userInfo4);
            policy.UsePolicyUserInfo5(userInfo5);

            return policy;
        }

        public override string GetRegisteredRegion()
        {
            string region = (string) RegistryOperations.ReadRegistryValue(
                AgentRegistry.PrintAgentRegistryKey,
                RegValue.CustomerSupport.Region);

            return region;
        }

        private Version GetCurrentVersion()
        {
            var local = RegistryOperations.ReadRegistryValue("SOFTWARE\\ElteLix\\PrintTracker", AgentRegistry.LocalPrintAgentRegistryKey.VersionNumberValueName);
            var version = Version.Parse(local.ToString());
            return new Version(version.Major, version.Minor, 0, 0);
        }
    }
}
