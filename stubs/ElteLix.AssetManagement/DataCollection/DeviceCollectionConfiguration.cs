// Stand-in for AssetManagement's DeviceCollectionConfiguration: the page-counting settings, kept as JSON text,
// e.g. {"printCounterParts":[{"Name":"Queue1","Command":"pjl","Type":"pcl","Driver":"d","PresetId":1}]}.
using System.Collections.Generic;
using System.Text.Json;

namespace ElteLix.AssetManagement.DataCollection
{
    public class DeviceCollectionConfiguration
    {
        public List<PrintCounterPart> printCounterParts;

        /// <summary>The settings in the text; null when there is no text.</summary>
        public static DeviceCollectionConfiguration Parse(string settings) =>
            string.IsNullOrWhiteSpace(settings) ? null
                : JsonSerializer.Deserialize<DeviceCollectionConfiguration>(settings, new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true });
    }
}
