// Stand-in for AssetManagement's SpAgentProxyServerSettings: entries of the proxy server file.
namespace ElteLix.AssetManagement.Library.Config
{
    public static class SpAgentProxyServerSettings
    {
        public const string kUrl = "Url";
        public const string kUsername = "Username";
        public const string kPassword = "Password";
    }
}
