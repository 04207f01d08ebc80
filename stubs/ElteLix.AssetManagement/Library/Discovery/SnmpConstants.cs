// Stand-in for AssetManagement's SnmpConstants: the library's default retry limit and time-out of a device lookup.
namespace ElteLix.AssetManagement.Library.Impl.Snmp.Discovery
{
    public static class SnmpConstants
    {
        public const int DefaultRetryLimit = 2;
        public const int DefaultTimeoutMilliseconds = 5000;

        public static void GetLimitAndTimeOutConstants(out int retryLimit, out int timeoutMilliseconds)
        {
            retryLimit = DefaultRetryLimit;
            timeoutMilliseconds = DefaultTimeoutMilliseconds;
        }
    }
}
