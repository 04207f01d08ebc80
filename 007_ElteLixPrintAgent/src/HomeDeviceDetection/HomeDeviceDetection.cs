using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace ElteLix.PrintAgent.HomeDeviceDetection
{
    /// <summary>
    /// Watches the machine's networks for the home-device heuristics: whether the machine is still on the networks
    /// (gateways) it was on when the detection started, and whether a VPN adapter is up.
    /// </summary>
    public sealed class HomeDeviceDetection : IDisposable
    {
        private readonly HashSet<string> networksAtStart;

        public HomeDeviceDetection()
        {
            networksAtStart = CurrentNetworks();
            Evaluate();
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
        }

        /// <summary>The network heuristics as of the last network change.</summary>
        public Heuristics NetworkHeuristics { get; private set; }

        private void OnNetworkAddressChanged(object sender, EventArgs e) => Evaluate();

        private void Evaluate()
        {
            var adapters = UpAdapters().ToList();
            var heuristics = CurrentNetworks().SetEquals(networksAtStart) ? Heuristics.NetworkAsAtInstallation : Heuristics.DifferentNetworkAsAtInstallation;
            heuristics |= adapters.Any(a => a.NetworkInterfaceType == NetworkInterfaceType.Ppp || a.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                ? Heuristics.VpnAdapterInUse : Heuristics.VpnAdapterNotInUse;
            NetworkHeuristics = heuristics;
        }

        private static IEnumerable<NetworkInterface> UpAdapters() =>
            NetworkInterface.GetAllNetworkInterfaces().Where(a => a.OperationalStatus == OperationalStatus.Up && a.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        private static HashSet<string> CurrentNetworks() =>
            new HashSet<string>(UpAdapters().SelectMany(a => a.GetIPProperties().GatewayAddresses).Select(g => g.Address.ToString()));

        public void Dispose()
        {
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
        }
    }
}
