// Stand-in for AssetManagement's SNMP settings names.
namespace ElteLix.AssetManagement.Snmp
{
    public static class Config
    {
        public enum SnmpVersion
        {
            Version1,
            Version2c,
            Version3,
        }
    }
}
