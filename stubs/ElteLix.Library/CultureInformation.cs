// Stand-in for ElteLix.Library's CultureInformation: the brand name and the UI culture cached in the agent's registry key.
using System.Globalization;

namespace ElteLix.Library
{
    public static class CultureInformation
    {
        public const string BrandName = "ElteLix";

        /// <summary>Applies the culture cached under the agent key ("Culture"); nothing changes when none is cached.</summary>
        public static void LoadFromCache()
        {
            var name = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, "Culture", (object)null)?.ToString();
            if (string.IsNullOrEmpty(name)) return;
            try
            {
                CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
            }
        }
    }
}
