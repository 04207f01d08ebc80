using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Evritro.Mps.SecurePullPrint.Interfaces;
using Xunit;

namespace SecurePullPrint.Service.Windows.Tests
{
    public class PrintersTests
    {
        [Fact]
        public void ConfigId_IsTheFirst16BytesOfSha256OverDriverIdAndConfigName()
        {
            var printers = new Printers();
            var driver = new DriverInfo { Id = Guid.Parse("8d5f1f43-58c1-4b7e-9d0b-2f3f0c4f7a11"), Name = "Evritro IPP FendeNor Driver" };

            var id = printers.GenerateConfigGuid(driver, new DriverConfig { Name = "Floor 2" });

            var expected = new Guid(SHA256.HashData(Encoding.UTF8.GetBytes("8d5f1f43-58c1-4b7e-9d0b-2f3f0c4f7a11-Floor 2")).Take(16).ToArray());
            Assert.Equal(expected, id);
            Assert.Equal(id, printers.GenerateConfigGuid(driver, new DriverConfig { Name = "Floor 2" }));
            Assert.NotEqual(id, printers.GenerateConfigGuid(driver, new DriverConfig { Name = "Floor 3" }));
        }
    }
}
