// Stand-in for ElteLix.Library's AgentRegistry: where the print agent keeps its settings in the registry (under HKLM), and the machine id kept there.
using System;
using System.Security.Cryptography;
using System.Text;

namespace ElteLix.Library
{
    public static class AgentRegistry
    {
        public const string PrintAgentRegistryKey = "SOFTWARE\\ElteLix\\PrintAgent";

        public const string MachineGuidValueName = "MachineGuid";

        public static class LocalPrintAgentRegistryKey
        {
            public const string VersionNumberValueName = "VersionNumber";
        }

        /// <summary>
        /// The agent's machine id: the one stored under the agent key, else one made from Windows' own machine id
        /// (HKLM\SOFTWARE\Microsoft\Cryptography) and the salt, stored back when <paramref name="writeBack"/> is set.
        /// Null when neither is there.
        /// </summary>
        public static Guid? PrepareMachineGuid(string salt = null, bool writeBack = false)
        {
            if (Guid.TryParse(RegistryOperations.ReadRegistryValue(PrintAgentRegistryKey, MachineGuidValueName)?.ToString(), out var stored))
                return stored;
            var windowsId = RegistryOperations.ReadRegistryValue("SOFTWARE\\Microsoft\\Cryptography", "MachineGuid")?.ToString();
            if (string.IsNullOrEmpty(windowsId))
                return null;
            byte[] hash;
            using (var sha = SHA256.Create())
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(windowsId + (salt ?? string.Empty)));
            var machineGuid = new Guid(hash.AsSpan(0, 16));
            if (writeBack)
                RegistryOperations.WriteRegistryKey(PrintAgentRegistryKey, MachineGuidValueName, machineGuid.ToString());
            return machineGuid;
        }
    }
}
