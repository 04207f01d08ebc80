// Stand-in for AssetManagement's SnmpFetcher: reads a printer's life page counter and status from the SnmpDevice at the address.
using System;

namespace ElteLix.AssetManagement.Snmp
{
    public class SnmpFetcher
    {
        readonly string ipAddress;
        readonly string community;

        public SnmpFetcher(string ipAddress, int port, Config.SnmpVersion version, string community, TimeSpan timeout, int retries)
        {
            this.ipAddress = ipAddress;
            this.community = community;
        }

        /// <summary>Throws <see cref="TimeoutException"/> when no device answers.</summary>
        public PrinterLifeCountStatus GetPrinterLifeCountAndStatus()
        {
            var device = SnmpDevice.Query(ipAddress, community);
            return new PrinterLifeCountStatus { LifeCount = device.LifeCount, PrinterStatus = device.Status };
        }
    }
}
