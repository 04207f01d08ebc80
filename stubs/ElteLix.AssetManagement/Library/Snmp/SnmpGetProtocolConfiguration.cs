// Stand-in for AssetManagement's SnmpGetProtocolConfiguration: reach a device by community (SNMP v1/v2c).
namespace ElteLix.AssetManagement.Library.Snmp
{
    public class SnmpGetProtocolConfiguration : ISnmpProtocolConfiguration
    {
        public string Community { get; set; }
    }
}
