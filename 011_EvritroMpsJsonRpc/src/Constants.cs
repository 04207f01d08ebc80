namespace Evritro.Mps.JsonRpc
{
    static class Constants
    {
        public const string RoutingKeyPrefix = "RoutingKey:";
        public const string RoutingKeyPlease = "RoutingKeyPlease";
        public const string Forbidden = "Forbidden";
    }
}
