// Stand-in for PsLib's PrintAgentNames: names of the agent's files, INI sections and entries, and registry keys.
namespace ElteLix.PsLib
{
    public static class PrintAgentNames
    {
        public const string kRegIdleTimeProfiler = "IdleTimeProfiler";
        public const string kRegJobMailProfiler = "JobMailProfiler";
        public const string kRegPageCounter = "PageCounter";
        public const string kRegScanMailProfiler = "ScanMailProfiler";
        public const string kRegVerboseLogging = "VerboseLogging";
        public const string kSpAgentProxyServerSection = "ProxyServer";
        public const string kSpAgentSapConnectionShareId = "ConnectionShareId";
        public const string kSpAgentSapMaserDataFile = "SapMasterData.ini";
        public const string kSpAgentSapMasterDataPassword = "Password";
        public const string kSpAgentSapMasterDataSapClient = "SapClient";
        public const string kSpAgentSapMasterDataSapSystem = "SapSystem";
        public const string kSpAgentSapMasterDataSection = "SapMasterData";
        public const string kSpAgentSapMasterDataServer = "Server";
        public const string kSpAgentSapMasterDataSystemId = "SystemId";
        public const string kSpAgentSapMasterDataUserName = "UserName";
        public const string kSpAgentUdpTcpPortOverrideSection = "UdpTcpPortOverride";
        public const string kSpSetupIniEntryMpsApiVersioningBaseUrl = "MpsApiVersioningBaseUrl";
        public const string kSpSetupIniEntryMpsApiVersioningUrlPrefix = "MpsApiVersioningUrlPrefix";
        public const string kSpSetupIniEntryMpsApiVersioningUrlSuffix = "MpsApiVersioningUrlSuffix";
        public const string kSpSetupIniSectionMain = "Main";
    }
}
