// Stand-in for AssetManagement's ISnmpProtocolConfiguration: how to reach a device (community or SNMPv3 user).
namespace ElteLix.AssetManagement.Library.Snmp
{
    public interface ISnmpProtocolConfiguration
    {
    }
}
