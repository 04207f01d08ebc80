// Stand-in for AssetManagement's SNMP configuration helpers.
using ElteLix.AssetManagement.Configuration;

namespace ElteLix.AssetManagement.Library.Impl.Snmp.Discovery
{
    public static class SnmpConfigurationExtensions
    {
        /// <summary>Time one SNMP operation may take: every request with its retries, in milliseconds.</summary>
        public static int SnmpOperationTimeout(this ISnmpConfiguration configuration) =>
            configuration.RequestTimeout * (configuration.RequestRetries + 1);
    }
}
