// Stand-in for AssetManagement's RegistryUtil: the page-counting settings the registry would hold, kept in memory.
namespace ElteLix.AssetManagement
{
    public static class RegistryUtil
    {
        /// <summary>The device-collection settings text (see <c>DeviceCollectionConfiguration.Parse</c>); null when none are set.</summary>
        public static string DeviceCollectionSettings { get; set; }
    }
}
