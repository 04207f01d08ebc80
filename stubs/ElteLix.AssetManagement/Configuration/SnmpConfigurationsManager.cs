// Stand-in for AssetManagement's SnmpConfigurationsManager: the SNMPv3 credentials configured on this machine, in memory.
using System.Collections.Generic;

namespace ElteLix.AssetManagement.Configuration
{
    public class SnmpConfigurationsManager
    {
        public static SnmpConfigurationsManager Instance { get; } = new SnmpConfigurationsManager();

        public List<SnmpV3Configuration> SnmpV3ConfigurationList { get; } = new List<SnmpV3Configuration>();
    }
}
