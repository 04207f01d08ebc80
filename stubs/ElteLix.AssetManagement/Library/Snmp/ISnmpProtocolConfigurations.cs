// Stand-in for AssetManagement's ISnmpProtocolConfigurations: the ways to reach a device, tried in order.
using System.Collections.Generic;

namespace ElteLix.AssetManagement.Library.Snmp
{
    public interface ISnmpProtocolConfigurations : IEnumerable<ISnmpProtocolConfiguration>
    {
    }
}
