// Stand-in for AssetManagement's SnmpProtocolConfigurations: a fixed list of the ways to reach a device.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ElteLix.AssetManagement.Library.Snmp
{
    public class SnmpProtocolConfigurations : ISnmpProtocolConfigurations
    {
        readonly List<ISnmpProtocolConfiguration> configurations;

        public SnmpProtocolConfigurations(IEnumerable<ISnmpProtocolConfiguration> configurations)
        {
            this.configurations = configurations.ToList();
        }

        public IEnumerator<ISnmpProtocolConfiguration> GetEnumerator() => configurations.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
