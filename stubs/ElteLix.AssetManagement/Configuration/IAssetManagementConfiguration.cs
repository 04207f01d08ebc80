// Stand-in for AssetManagement's IAssetManagementConfiguration: the settings a collection runs with.
using ElteLix.AssetManagement.Library.Instrumentation;

namespace ElteLix.AssetManagement.Configuration
{
    public interface IAssetManagementConfiguration
    {
        ICollectionSettings CollectionSettings { get; }
        IInstrumentation Instrumentation { get; set; }
        ISnmpConfiguration SnmpConfiguration { get; }
    }
}
