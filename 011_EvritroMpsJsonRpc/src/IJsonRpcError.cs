namespace Evritro.Mps.JsonRpc
{
    /// <summary>
    /// Provides common interface for conveying JSON-RPC error.
    /// </summary>
    public interface IJsonRpcError
    {
        /// <summary>
        /// Gets the JSON-RPC error.
        /// </summary>
        JsonRpcError Error { get; }
    }
}
