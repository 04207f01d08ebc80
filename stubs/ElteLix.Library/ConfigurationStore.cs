// Stand-in for ElteLix.Library's ConfigurationStore: named configuration values kept under the agent's Configuration key.
namespace ElteLix.Library
{
    public static class ConfigurationStore
    {
        public const string KeyName = AgentRegistry.PrintAgentRegistryKey + "\\Configuration";

        public static bool SetValue(string name, string value) => RegistryOperations.WriteRegistryKey(KeyName, name, (object)value);

        public static string GetValue(string name) => RegistryOperations.ReadRegistryValue(KeyName, name, (object)null)?.ToString();
    }
}
