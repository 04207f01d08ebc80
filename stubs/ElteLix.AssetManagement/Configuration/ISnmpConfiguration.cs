// Stand-in for AssetManagement's ISnmpConfiguration: communities, port, retries and time-outs of SNMP requests.
using System.Collections.Generic;
using ElteLix.AssetManagement.Library.Snmp;

namespace ElteLix.AssetManagement.Configuration
{
    public interface ISnmpConfiguration
    {
        IEnumerable<string> Commnities { get; }
        int Port { get; }
        string DefaultCommunity { get; }
        int DefaultPort { get; }
        int RequestRetries { get; }
        int RequestTimeout { get; }
        ISnmpProtocolConfigurations ProtocolConfigurations { get; }
    }
}
