// Stand-in for what AssetManagement finds on this machine and its network: the registry's device-collection settings and
// the printers that answer SNMP, read at each use from one JSON file under the temp folder, e.g.
// {"DeviceCollectionSettings":{"printCounterParts":[{"Name":"Queue1","Command":"pjl","Type":"pcl","Driver":"d","PresetId":1}]},
//  "Devices":[{"IpAddress":"10.0.0.5","HostName":"printer.example","Community":"public","LifeCount":1200,"Status":"Idle",
//              "Values":{"manufacturer":"Acme","model":"Laser 9"}}]}
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using ElteLix.AssetManagement.Snmp;

namespace ElteLix.AssetManagement
{
    public static class AssetManagementStandIn
    {
        public static string StateFile { get; } = Path.Combine(Path.GetTempPath(), "ElteLix.AssetManagement.json");

        internal sealed class State
        {
            public JsonElement? DeviceCollectionSettings { get; set; }
            public List<SnmpDevice> Devices { get; set; } = new List<SnmpDevice>();
        }

        /// <summary>What the file holds; nothing when there is no file.</summary>
        internal static State Read() =>
            File.Exists(StateFile)
                ? JsonSerializer.Deserialize<State>(File.ReadAllText(StateFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter() } })
                : new State();
    }
}
