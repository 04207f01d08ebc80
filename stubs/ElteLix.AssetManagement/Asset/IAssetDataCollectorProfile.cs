// Stand-in for AssetManagement's IAssetDataCollectorProfile: looks a device up and collects its data.
using ElteLix.AssetManagement.Configuration;
using ElteLix.PsLib;

namespace ElteLix.AssetManagement.Asset
{
    public interface IAssetDataCollectorProfile
    {
        /// <summary>The device's values, with "snmpresult" True, or only "snmpresult" False when no device answers.</summary>
        IKeyValueBag LookupDeviceWithIp(string ipAddress, IAssetManagementConfiguration configuration);

        IKeyValueBag LookupDeviceWithFqdn(string fqdn, IAssetManagementConfiguration configuration);
    }
}
