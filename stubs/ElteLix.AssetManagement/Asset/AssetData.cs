// Stand-in for AssetManagement's AssetData: named values of an asset.
using System;
using System.Collections.Generic;

namespace ElteLix.AssetManagement.Asset
{
    public class AssetData : IAssetData
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void AddValue(string name, object value) => values[name] = value;

        public object GetValue(string name) => values.TryGetValue(name, out var value) ? value : null;
    }
}
