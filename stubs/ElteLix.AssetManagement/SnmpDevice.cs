// Stand-in for the network printers that AssetManagement queries over SNMP: the devices listed in the stand-in's file
// (AssetManagementStandIn.StateFile), each with its address, community, life page counter, status and the values a
// lookup returns.
using System;
using System.Collections.Generic;
using System.Linq;
using ElteLix.AssetManagement.Collectors;

namespace ElteLix.AssetManagement.Snmp
{
    public class SnmpDevice
    {
        public string IpAddress { get; set; }
        public string HostName { get; set; }
        public string Community { get; set; } = "public";
        public int LifeCount { get; set; }
        public AssetDataEnums.PrinterStatus Status { get; set; } = AssetDataEnums.PrinterStatus.Idle;

        /// <summary>Collected values (manufacturer, model, serial number, ...) by name.</summary>
        public IDictionary<string, string> Values { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The device at the IP address or host name, or null.</summary>
        public static SnmpDevice Find(string address) =>
            address == null ? null : AssetManagementStandIn.Read().Devices.FirstOrDefault(d =>
                string.Equals(d.IpAddress, address, StringComparison.OrdinalIgnoreCase) || string.Equals(d.HostName, address, StringComparison.OrdinalIgnoreCase));

        /// <summary>The device when it answers the community; an SNMP agent ignores requests with another community.</summary>
        public static SnmpDevice Query(string address, string community)
        {
            var device = Find(address);
            if (device == null || !string.Equals(device.Community, community ?? "public", StringComparison.Ordinal))
                throw new TimeoutException($"No SNMP answer from {address}.");
            return device;
        }
    }
}
