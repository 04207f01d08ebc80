// Stand-in for AssetManagement's FileUtilities: names of the agent's configuration files.
namespace ElteLix.AssetManagement.Library.Config
{
    public static class FileUtilities
    {
        public const string AgentProxyServerFile = "ProxyServer.ini";
        public const string AgentUdpTcpPortOverrideFile = "UdpTcpPortOverride.ini";
    }
}
