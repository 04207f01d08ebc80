/*
 * Holds one print queue's captured state and serializes it as JSON: printer info, TCP/IP port
 * data, DEVMODE with extra bytes, device-setting registry values, per-user preference blobs and
 * property bags. Instances come from an installed queue, from a JSON config renamed by
 * SetQueueName, or from CreateDefault. Callers set the port through SetPortSpec and the driver
 * through SetDriver, then call Install, which creates the port, adds or updates the queue with
 * retries and restores device settings. SaveConfig writes the JSON with port identifiers replaced
 * by a placeholder.
 */
using System;
using System.IO;
using System.Threading;
using System.Printing;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Win32;
using Newtonsoft.Json;

using Evritro.Mps.SecurePullPrint.Interfaces;
using ElteLix.SecurePullPrint.Core;

namespace PrnInstallLibrary
{
    /// <summary>
    /// Constructor of class <c>Queue</c> should not be called directly except for test code. Use
    /// <see cref="PrnFactory.FromSystemInstalledQueues"/> or <see cref="PrnFactory.FromConfigPath"/> to initialize
    /// </summary>
    public class Queue : Packable
    {
        /// <summary>
        /// Saved with every config and read back on load; PrnInstaller rejects configs whose major
        /// version is above what it handles.
        /// </summary>
        [JsonProperty]
        internal Version ManifestVersion { get; private set; } = new(1, 0, 0);
        /// <summary>
        /// Limits passed to SafeSubstring for LPR queue names and generated port names; protocol 2
        /// marks an LPR port in SetQueueName.
        /// </summary>
        private const int MAX_QUEUENAME_LEN = 32;
        private const int PROTOCOL_LPR_TYPE = 2;
        private const int MAX_PORTNAME_LEN = 64;
        /// <summary>
        /// Written by SaveConfig in place of the host, IP and port names.
        /// </summary>
        private const string Blank = "Not captured";
        private DEVMODE _devMode;

        /// <summary>
        /// These properties wrap private fields so they serialize, while the methods below change
        /// single members of _printerInfo2, _portData and _devMode through the fields.
        /// </summary>
        [JsonProperty]
        internal PRINTER_INFO_2 PrinterInfo2
        {
            get => _printerInfo2;
            set => _printerInfo2 = value;
        }

        [JsonProperty]
        internal PORT_DATA_1 PortData
        {
            get => _portData;
            set => _portData = value;
        }

        [JsonProperty]
        internal DEVMODE DevMode
        {
            get => _devMode;
            set => _devMode = value;
        }

        public string DriverName { get; set; }

        [JsonProperty]
        internal byte[]? DevModeExtra { get; set; }
        private PORT_DATA_1 _portData;

        private PRINTER_INFO_2 _printerInfo2;

        /// <summary>
        /// Values keyed by registry path; SetQueueName rewrites each path for a new name, and
        /// Install imports them under HKLM.
        /// </summary>
        [JsonProperty]
        internal IDictionary<string, byte[]>? DeviceSettingRegistry { get; set; }
        [JsonProperty]
        internal byte[]? DevModePerUser { get; set; }
        [JsonProperty]
        internal byte[]? DevModes2 { get; set; }
        [JsonProperty]
        internal byte[]? PropertyBagsValue { get; set; }

        public override string ToString()
        {
            return Name;
        }

        internal static IEnumerable<string> ListQueues()
        {
            using var printServer = new LocalPrintServer();
            return printServer.GetPrintQueues().Select(q => q.Name);
        }

        public static Queue GetQueue (string queueName)
        {
            return WinspoolPrinter.GetQueue(queueName) ?? throw new Exception($"Queue {queueName} does not exist");
        }

        internal void SaveConfig(string configPath)
        {
            Logger.Log($"[{nameof(Queue)}.{nameof(SaveConfig)}] Export queue '{Name}' configuration to '{configPath}'");
            var portData = _portData;
            var printerInfo2 = _printerInfo2;
            // The blanked names exist only while the JSON is written; the saved values are put
            // back afterwards, so the file carries no address and the instance keeps its port.
            _printerInfo2.pPortName = _portData.sztHostAddress = _portData.sztIPAddress = _portData.sztPortName = Blank;
            File.WriteAllText(configPath, Serialize());
            _portData = portData;
            _printerInfo2 = printerInfo2;
        }

        /// <summary>
        /// Creates the port before adding the queue whose printer info names that port.
        /// </summary>
        internal void Install()
        {
            CreatePrintPort();
            var attempt = 0;
            const int maxAttempts = 3;
            while (true)
            {
                WinspoolPrinter.AddOrUpdateQueue(PrinterInfo2, DevMode, DevModeExtra);
                if (IsQueueDevModeDataInstalled()) break;
                // attempt runs from 0 to 3, so AddOrUpdateQueue runs at most four times before
                // this throws; the log's attempt + 2 numbers the coming try, 2 through 4.
                if (attempt == maxAttempts) throw new Exception($"[{nameof(Queue)}.{nameof(Install)}] Failed to install queue after {maxAttempts} tries");
                Logger.Log($"[{nameof(Queue)}.{nameof(Install)}] Failed to verify queue is installed completely, delete the queue and try again for the {attempt + 2}-th times");
                Thread.Sleep(1000);
                // A queue that fails the check is deleted, with a one-second pause before and
                // after, before the next try.
                WinspoolPrinter.DeleteQueue(Name);
                Thread.Sleep(1000);
                attempt++;
            }

            if (DeviceSettingRegistry != null)
            {
                Logger.Log($"[{nameof(Queue)}.{nameof(Install)}] Restore device setting registry");
                Helper.ImportRegistry(RegistryHive.LocalMachine, DeviceSettingRegistry);
            }
            Logger.Log($"[{nameof(Queue)}.{nameof(Install)}] Import/Update queue '{Name}' with driver '{DriverName}' IP Address {_portData.sztHostAddress} completed");
        }

        private void SetAddress(string networkAddress)
        {
            if (networkAddress == null) throw new ArgumentNullException(nameof(networkAddress));
            // Port number 0 means there is no TCP/IP port data yet, as after SetPortName or a
            // named-port CreateDefault, so a default port is built first.
            if (_portData.dwPortNumber == 0)
            {
                _portData = CreateDefaultTcpIpPort(networkAddress, "mps_" + networkAddress + "_DEFAULT");
            }
            _portData.sztHostAddress = networkAddress;
            var portTitle = _portData.sztPortName.EndsWith("DEFAULT") ? "DEFAULT" : _portData.dwPortNumber.ToString();
            _portData.sztPortName = _printerInfo2.pPortName = ("mps_" + networkAddress + "_" + portTitle).SafeSubstring(0, MAX_PORTNAME_LEN);
            // A host name such as printer.local leaves sztIPAddress empty.
            _portData.sztIPAddress = IPAddress.TryParse(networkAddress, out _) ? networkAddress : string.Empty;
        }

        internal void SetPortName(string portName)
        {
            if (portName == null) throw new ArgumentNullException(nameof(portName));
            // Resetting the port data gives port number 0 and no port name, so CreatePrintPort
            // adds no TCP port and a later SetAddress builds a default one.
            _portData = default;
            _printerInfo2.pPortName = portName;
        }

        internal void SetPortSpec(PortSpec portSpec)
        {
            if (portSpec.IsPortName) SetPortName(portSpec.PortName);
            else SetAddress(portSpec.NetworkAddress);
        }

        internal static Queue FromSystemInstalledQueues(string queueName)
        {
            return WinspoolPrinter.GetQueue(queueName) ?? throw new Exception($"Queue {queueName} does not exist");
        }

        internal static Queue CreateFromConfig(string queueName, string configPath)
        { 
            var queue = JsonConvert.DeserializeObject<Queue>(File.ReadAllText(configPath)) ?? throw new Exception($"Failed to deserialize queue from {configPath}");
            // The config's queue name is replaced, which also rewrites the device-setting registry
            // paths.
            queue.SetQueueName(queueName);
            return queue;
        }

        internal static Queue CreateDefault(string queueName, PortSpec portSpec, string driverName)
        {
            var portName = portSpec.IsPortName ? portSpec.PortName : ("mps_" + portSpec.NetworkAddress + "_DEFAULT").SafeSubstring(0, MAX_PORTNAME_LEN);
            return new Queue
            {
                DriverName = driverName,
                PortData = portSpec.IsPortName ? default : CreateDefaultTcpIpPort(portSpec.NetworkAddress, portName),
                PrinterInfo2 = new PRINTER_INFO_2
                {
                    pDataType = "RAW",
                    pPortName = portName,
                    pDriverName = driverName,
                    pPrinterName = queueName,
                    pPrintProcessor = "WinPrint",
                },
                Name = queueName,
            };
        }

        /// <summary>
        /// sztIPAddress is filled only when the address parses as an IP address, as in SetAddress.
        /// </summary>
        internal static PORT_DATA_1 CreateDefaultTcpIpPort (string networkAddress, string portName)
        {
            return new PORT_DATA_1
            {
                dwPortNumber = 9100,
                dwProtocol = 1, // This is the default value from wizard connecting a printer with windows common driver
                dwSNMPDevIndex = 1,
                dwSNMPEnabled = 1,
                dwVersion = 1,
                sztSNMPCommunity = "public",
                sztHostAddress = networkAddress,
                sztIPAddress = IPAddress.TryParse(networkAddress, out _) ? networkAddress : string.Empty,
                sztPortName = portName,
            };
        }

        /// <summary>
        /// Reads this user's two preference blobs for the queue; SetAllUsersPreferences later
        /// writes them back.
        /// </summary>
        internal void GetUserPreferences(string userSid)
        {
            DevModePerUser = UserPreferences.ReadFromRegistry("DevModePerUser", userSid, Name);
            DevModes2 = UserPreferences.ReadFromRegistry("DevModes2", userSid, Name);
        }

        internal void SetAllUsersPreferences()
        {
            UserPreferences.WriteToRegistry("DevModePerUser", Name, DevModePerUser);
            UserPreferences.WriteToRegistry("DevModes2", Name, DevModes2);
        }

        internal void ExportAllUsersPropertyBags()
        {
            PropertyBags.WriteToRegistry(DriverName, PropertyBagsValue);
        }

        /// <summary>
        /// Property bags are keyed by driver name and are written back by
        /// ExportAllUsersPropertyBags.
        /// </summary>
        internal void ImportPropertyBagsValue(string userSid)
        {
            PropertyBagsValue = PropertyBags.ReadFromRegistry(userSid, DriverName);
        }

        internal void SetDriver(string driverName)
        {
            _printerInfo2.pDriverName = driverName;
        }

        private void CreatePrintPort()
        {
            // TCP/IP port data wins when it has a name; otherwise only the literal port name NUL:
            // adds a port, and any other name adds none.
            if (PortData.sztPortName != null)
            {
                WinspoolPort.AddTcpPort(PortData);
            }
            else if (_printerInfo2.pPortName == "NUL:")
            {
                WinspoolPort.AddNulPort();
            }
        }

        private void SetQueueName(string newName)
        {
            if (string.IsNullOrEmpty(newName)) throw new Exception("Null or empty queue name");
            if (DeviceSettingRegistry != null)
            {
                var newDeviceSettingRegistry = new Dictionary<string, byte[]>();
                foreach (var setting in DeviceSettingRegistry)
                {
                    // Paths are rewritten while Name is still the old one, because they match it
                    // as a whole segment: with Name Old, \Printers\Old\Settings becomes
                    // \Printers\New\Settings, and a path without \Old\ stays unchanged.
                    var newKey = setting.Key.Replace($"\\{Name}\\", $"\\{newName}\\");
                    newDeviceSettingRegistry[newKey] = setting.Value;
                }
                DeviceSettingRegistry = newDeviceSettingRegistry;
            }
            _devMode.dmDeviceName = _printerInfo2.pPrinterName = Name = newName;
            // LPR ports get the queue name through SafeSubstring(0, 32); other protocols get an
            // empty string.
            _portData.sztQueue = _portData.dwProtocol == PROTOCOL_LPR_TYPE ? newName.SafeSubstring(0, MAX_QUEUENAME_LEN) : string.Empty;
        }

        private bool IsQueueDevModeDataInstalled()
        {
            var installedQueue = WinspoolPrinter.GetQueue(Name);
            // Returning false sends Install into another attempt; any queue that can be read back
            // counts as installed.
            if (installedQueue == null) return false;
            var installedDevMode = installedQueue.DevMode;
            return true;
        }
    }
}
