namespace Evritro.Mps.JsonRpc
{
    /// <summary>
    /// Provides a common request handler interface.
    /// </summary>
    public interface IJsonRequestHandler
    {
        /// <summary>
        /// Process a remote request.
        /// </summary>
        /// <param name="request">Passed request.</param>
        /// <returns>Generated response.</returns>
        JsonRpcResponse Process(JsonRpcRequest request);
    }
}
