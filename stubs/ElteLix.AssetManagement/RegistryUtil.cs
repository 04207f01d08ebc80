// Stand-in for AssetManagement's RegistryUtil: the page-counting settings the registry would hold, read from the
// stand-in's file (AssetManagementStandIn.StateFile).
namespace ElteLix.AssetManagement
{
    public static class RegistryUtil
    {
        /// <summary>The device-collection settings text (see <c>DeviceCollectionConfiguration.Parse</c>); null when none are set.</summary>
        public static string DeviceCollectionSettings => AssetManagementStandIn.Read().DeviceCollectionSettings?.GetRawText();
    }
}
