namespace Evritro.Mps.JsonRpc
{
    /// <summary>
    /// Provides common interface to communicate with remote end.
    /// </summary>
    public interface IJsonRpcExchange
    {
        string Name { get; }
        JsonRpcResponse SendToRemote(JsonRpcRequest request);
        void AddRemoteRequestHandler(IJsonRequestHandler handler);
    }
}
