namespace Evritro.Mps.JsonRpc
{
    public enum RouteSelection
    {
        Exact,

        FirstMatched,

        AnyMatched,

        Broadcast
    }
}
