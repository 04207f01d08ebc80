// Stand-in for AssetManagement's collector profiles: a profile collects what the SnmpDevice at an address holds.
using System;
using System.Collections.Concurrent;
using ElteLix.AssetManagement.Configuration;
using ElteLix.AssetManagement.Snmp;
using ElteLix.PsLib;

namespace ElteLix.AssetManagement.Asset
{
    public class AssetDataCollectorProfileFactory
    {
        public static AssetDataCollectorProfileFactory Factory { get; } = new AssetDataCollectorProfileFactory();

        readonly ConcurrentDictionary<string, IAssetDataCollectorProfile> profiles = new ConcurrentDictionary<string, IAssetDataCollectorProfile>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The profile of that name (one instance per name).</summary>
        public IAssetDataCollectorProfile Profile(string name) => profiles.GetOrAdd(name, n => new CollectorProfile(n));

        sealed class CollectorProfile : IAssetDataCollectorProfile
        {
            readonly string name;

            public CollectorProfile(string name)
            {
                this.name = name;
            }

            public IKeyValueBag LookupDeviceWithIp(string ipAddress, IAssetManagementConfiguration configuration) =>
                Collect(ipAddress, configuration);

            public IKeyValueBag LookupDeviceWithFqdn(string fqdn, IAssetManagementConfiguration configuration) =>
                Collect(fqdn, configuration);

            IKeyValueBag Collect(string address, IAssetManagementConfiguration configuration)
            {
                var bag = new KeyValueBag();
                var community = configuration?.SnmpConfiguration?.DefaultCommunity;
                SnmpDevice device;
                try
                {
                    device = SnmpDevice.Query(address, community);
                }
                catch (TimeoutException)
                {
                    bag.Set("snmpresult", false);
                    return bag;
                }
                foreach (var value in device.Values)
                    bag.Set(value.Key, value.Value);
                bag.Set("ipaddress", device.IpAddress);
                bag.Set("profile", name);
                bag.Set("snmpresult", true);
                return bag;
            }
        }
    }
}
