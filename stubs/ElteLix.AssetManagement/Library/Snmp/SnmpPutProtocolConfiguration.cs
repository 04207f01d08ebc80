// Stand-in for AssetManagement's SnmpPutProtocolConfiguration: reach a device as an SNMPv3 user.
namespace ElteLix.AssetManagement.Library.Snmp
{
    public class SnmpPutProtocolConfiguration : ISnmpProtocolConfiguration
    {
        public string Username { get; set; }
        public string AuthenticationPassword { get; set; }
        public string AuthenticationProtocol { get; set; }
        public string PrivacyPassword { get; set; }
        public string PrivacyProtocol { get; set; }
    }
}
