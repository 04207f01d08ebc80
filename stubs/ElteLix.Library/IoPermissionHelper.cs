// Stand-in for ElteLix.Library's IoPermissionHelper: the WMI namespace of the hardware classes.
namespace ElteLix.Library
{
    public static class IoPermissionHelper
    {
        public const string HardwareClassesNamespace = @"root\cimv2";
    }
}
