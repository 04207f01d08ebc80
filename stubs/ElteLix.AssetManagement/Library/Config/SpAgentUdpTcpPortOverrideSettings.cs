// Stand-in for AssetManagement's SpAgentUdpTcpPortOverrideSettings: entry of the port override file.
namespace ElteLix.AssetManagement.Library.Config
{
    public static class SpAgentUdpTcpPortOverrideSettings
    {
        public const string kUdpTcpPortOverride = "UdpTcpPortOverride";
    }
}
