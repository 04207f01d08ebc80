// Stand-in for PsLib's Registry: the registry roots and the key and value names of the agent (Windows registry).
namespace ElteLix.PsLib
{
    public static class Registry
    {
        public const string KeyRegionFormat = @"Control Panel\International";
        public const string ValueCountry = "sCountry";
        public const string ValueRegion = "Region";
        public const string KeyPrintAgent = @"SOFTWARE\ElteLix\PrintAgent";
        public const string KeyPrintAgentLogging = @"SOFTWARE\ElteLix\PrintAgent\Logging";
        public const string ValueServiceVerbose = "ServiceVerbose";
        public const string ValueInjectedVerbose = "InjectedVerbose";
        public const string ValueServiceEventSources = "ServiceEventSources";
        public const string ValueInjectedEventSources = "InjectedEventSources";

        public static Microsoft.Win32.RegistryKey LocalMachine => Microsoft.Win32.Registry.LocalMachine;

        public static Microsoft.Win32.RegistryKey CurrentUser => Microsoft.Win32.Registry.CurrentUser;
    }
}
