// Stand-in for AssetManagement's SnmpV3Configuration: one set of SNMPv3 credentials.
namespace ElteLix.AssetManagement.Configuration
{
    public class SnmpV3Configuration
    {
        public string UserName { get; set; }
        public string AuthenticationPassword { get; set; }
        public string AuthenticationProtocol { get; set; }
        public string PrivacyPassword { get; set; }
        public string PrivacyProtocol { get; set; }
    }
}
