using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using ElteLix.SecurePullPrint.Core;
using Evritro.Mps.SecurePullPrint.Interfaces;
using Newtonsoft.Json.Linq;
using PrnInstallLibrary;
using Xunit;

namespace PrnInstallLibrary.Tests
{
    public class QueueConfigTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("prninstall").FullName;

        public QueueConfigTests()
        {
            CoreConfiguration.SpoolerServiceAppDataFolder = _dir;
        }

        public void Dispose() => Directory.Delete(_dir, true);

        private string SaveOfficeConfig(Action<Queue> change = null)
        {
            var queue = new PrnFactory().CreateDefaultQueue("Office", new PortSpec("10.1.2.3", false), "Acme v3");
            change?.Invoke(queue);
            var path = Path.Combine(_dir, "office.json");
            queue.SaveConfig(path);
            return path;
        }

        [Fact]
        public void SavedConfigurationIsInstalledUnderTheNewNameWithoutTheOldAddress()
        {
            Queue saved = null;
            var path = SaveOfficeConfig(q =>
            {
                saved = q;
                q.DevMode = new DEVMODE { dmDeviceName = "Office", dmSize = 220, dmDuplex = DMDuplex.DMDUP_VERTICAL };
                q.DevModeExtra = new byte[] { 1, 2, 3 };
                q.DeviceSettingRegistry = new Dictionary<string, byte[]> { [WinspoolPrinter.DeviceSettingKey("Office")] = new byte[] { 4, 5 } };
                q.DevModePerUser = new byte[] { 6 };
                q.PropertyBagsValue = new byte[] { 7 };
            });

            // The address stays out of the file but not out of the queue that was saved.
            Assert.Equal("mps_10.1.2.3_DEFAULT", saved.PrinterInfo2.pPortName);
            var json = JObject.Parse(File.ReadAllText(path));
            Assert.Equal("Not captured", (string)json["PrinterInfo2"]["pPortName"]);
            Assert.Equal("Not captured", (string)json["PortData"]["sztHostAddress"]);
            Assert.Equal("Not captured", (string)json["PortData"]["sztIPAddress"]);

            var copy = new PrnFactory().FromConfigPath("Branch", path);
            Assert.Equal("Branch", copy.Name);
            Assert.Equal("Branch", copy.PrinterInfo2.pPrinterName);
            Assert.Equal("Branch", copy.DevMode.dmDeviceName);
            Assert.Equal(DMDuplex.DMDUP_VERTICAL, copy.DevMode.dmDuplex);
            Assert.Equal("Acme v3", copy.DriverName);
            Assert.Equal("Acme v3", copy.PrinterInfo2.pDriverName);
            Assert.Equal(new byte[] { 1, 2, 3 }, copy.DevModeExtra);
            Assert.Equal(new byte[] { 4, 5 }, copy.DeviceSettingRegistry[WinspoolPrinter.DeviceSettingKey("Branch")]);
            Assert.Single(copy.DeviceSettingRegistry);
            Assert.Equal(new byte[] { 6 }, copy.DevModePerUser);
            Assert.Equal(new byte[] { 7 }, copy.PropertyBagsValue);
            Assert.Equal(string.Empty, copy.PortData.sztQueue);

            // Installing it at an address names the port after that address, keeping the saved port number.
            copy.SetPortSpec(new PortSpec("printer.example", false));
            Assert.Equal("mps_printer.example_9100", copy.PrinterInfo2.pPortName);
            Assert.Equal(copy.PrinterInfo2.pPortName, copy.PortData.sztPortName);
            Assert.Equal("printer.example", copy.PortData.sztHostAddress);
            Assert.Equal(string.Empty, copy.PortData.sztIPAddress);
        }

        [Fact]
        public void LprQueueNameFollowsTheRenameUpToThirtyTwoCharacters()
        {
            var path = SaveOfficeConfig(q => q.PortData = new PORT_DATA_1 { dwProtocol = 2, dwPortNumber = 515, sztQueue = "Office" });
            var copy = new PrnFactory().FromConfigPath(new string('B', 40), path);
            Assert.Equal(new string('B', 32), copy.PortData.sztQueue);
        }

        [Fact]
        public void NewerManifestVersionsAreReadBackAndRefused()
        {
            var path = SaveOfficeConfig();
            var json = JObject.Parse(File.ReadAllText(path));
            Assert.Equal(new Version(1, 0, 0), new PrnFactory().FromConfigPath("Q", path).ManifestVersion);
            json["ManifestVersion"] = "9.0.0";
            File.WriteAllText(path, json.ToString());
            Assert.Equal(9, new PrnFactory().FromConfigPath("Q", path).ManifestVersion.Major);

            var package = Path.Combine(_dir, "driver");
            Directory.CreateDirectory(package);
            File.WriteAllText(Path.Combine(package, "PackageManifest.json"), "{\"Name\":\"Acme v4\",\"ManifestVersion\":\"9.0.0\"}");
            ZipFile.CreateFromDirectory(package, package + ".zip");
            var error = Assert.Throws<NotSupportedException>(() => new PrnInstaller().InstallDriver(package + ".zip"));
            Assert.Contains("9.0.0", error.Message);
        }
    }
}
