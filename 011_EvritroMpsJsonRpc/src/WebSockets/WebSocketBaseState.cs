namespace Evritro.Mps.JsonRpc.WebSockets
{
    public enum WebSocketBaseState
    {
        Created,

        Connecting,

        Connected,

        Disconnecting,

        Disconnected,

        Disposed
    }
}
