using Evritro.Mps.SecurePullPrint.Interfaces;
using PrnInstallLibrary;
using Xunit;

namespace PrnInstallLibrary.Tests
{
    public class PortNamingTests
    {
        [Fact]
        public void DefaultQueueGetsAStandardTcpIpPortNamedAfterTheAddress()
        {
            var queue = new PrnFactory().CreateDefaultQueue("Office", new PortSpec("10.1.2.3", false), "Acme");
            Assert.Equal("mps_10.1.2.3_DEFAULT", queue.PrinterInfo2.pPortName);
            Assert.Equal(queue.PrinterInfo2.pPortName, queue.PortData.sztPortName);
            Assert.Equal(9100u, queue.PortData.dwPortNumber);
            Assert.Equal("public", queue.PortData.sztSNMPCommunity);
            Assert.Equal("10.1.2.3", queue.PortData.sztIPAddress);

            var longHost = new string('h', 80) + ".example";
            var hostQueue = new PrnFactory().CreateDefaultQueue("Office", new PortSpec(longHost, false), "Acme");
            Assert.Equal(("mps_" + longHost).Substring(0, 64), hostQueue.PrinterInfo2.pPortName);
            Assert.Equal(string.Empty, hostQueue.PortData.sztIPAddress);
        }

        [Fact]
        public void NamedPortIsUsedAsItIsAndCreatesNoTcpIpPort()
        {
            var queue = new PrnFactory().CreateDefaultQueue("Office", new PortSpec("SecureDeliveryPort", true), "Acme");
            Assert.Equal("SecureDeliveryPort", queue.PrinterInfo2.pPortName);
            Assert.Null(queue.PortData.sztPortName);
        }

        [Fact]
        public void AddressChangeKeepsThePortKind()
        {
            var queue = new PrnFactory().CreateDefaultQueue("Office", new PortSpec("10.1.2.3", false), "Acme");
            queue.SetPortSpec(new PortSpec("10.9.9.9", false));
            Assert.Equal("mps_10.9.9.9_DEFAULT", queue.PrinterInfo2.pPortName);

            queue.PortData = new PORT_DATA_1 { sztPortName = "mps_10.9.9.9_9101", dwPortNumber = 9101 };
            queue.SetPortSpec(new PortSpec("10.8.8.8", false));
            Assert.Equal("mps_10.8.8.8_9101", queue.PortData.sztPortName);
            Assert.Equal("10.8.8.8", queue.PortData.sztHostAddress);

            queue.SetPortSpec(new PortSpec("LPT1:", true));
            Assert.Equal("LPT1:", queue.PrinterInfo2.pPortName);
            Assert.Null(queue.PortData.sztPortName);
        }

        [Fact]
        public void SecureDeliveryPortBecomesNulForV4DriversOnly()
        {
            var secure = new PortSpec("SecureDeliveryPort", true);
            Assert.Equal("NUL:", PrnInstaller.FixQueuePort(DriverType.V4, secure).PortName);
            Assert.Same(secure, PrnInstaller.FixQueuePort(DriverType.V3, secure));
            var address = new PortSpec("SecureDeliveryPort", false);
            Assert.Same(address, PrnInstaller.FixQueuePort(DriverType.V4, address));
        }
    }
}
