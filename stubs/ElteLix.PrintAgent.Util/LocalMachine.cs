// Stand-in for the clientless agent's LocalMachine: this machine's collection settings (SNMP) for the processors.
using ElteLix.AssetManagement.Configuration;

namespace ElteLix.PrintAgent.Util
{
    public class LocalMachine
    {
        public static LocalMachine Current { get; private set; }

        public static void Initialize(IAssetManagementConfiguration configuration)
        {
            Current = new LocalMachine { Configuration = configuration };
        }

        public IAssetManagementConfiguration Configuration { get; private set; }

        public ISnmpConfiguration SnmpConfiguration => Configuration.SnmpConfiguration;
    }
}
