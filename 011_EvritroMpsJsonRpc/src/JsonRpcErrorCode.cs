namespace Evritro.Mps.JsonRpc
{
    /// <summary>
    /// standard error code values defined by the spec.
    /// </summary>
    public enum JsonRpcErrorCode
    {
        /// <summary>
        /// error includes an invalid JSON.
        /// </summary>
        ParserError = -32700,

        /// <summary>
        /// error includes invalid JSON-RPC object.
        /// </summary>
        InvalidRequest = -32600,

        /// <summary>
        /// The method specified in the request does not exist.
        /// </summary>
        MethodNotFound = -32601,

        /// <summary>
        /// specified method has inappropriate parameters.
        /// </summary>
        InvalidParams = -32602,

        /// <summary>
        /// generic server error.
        /// </summary>
        InternalError = -32603,

        /// <summary>
        /// Reserved for application specific errors.
        /// </summary>
        ServerError = -32000,
    }
}
