// Stand-in for AssetManagement's IAssetData: named values of an asset.
namespace ElteLix.AssetManagement.Asset
{
    public interface IAssetData
    {
        object GetValue(string name);
    }
}
