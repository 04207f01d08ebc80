// Stand-in for AssetManagement's ICollectionSettings.
using ElteLix.AssetManagement.Asset;

namespace ElteLix.AssetManagement.Configuration
{
    public interface ICollectionSettings
    {
        bool Enabled { get; }
        int ConcurrencyLimit { get; }
        bool DisableHostnameLookup { get; }
        IAssetData GlobalVariables { get; }
        int PingRequestDelay { get; }
    }
}
