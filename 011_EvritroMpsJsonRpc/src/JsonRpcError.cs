namespace Evritro.Mps.JsonRpc
{
    using Newtonsoft.Json;

    /// <summary>
    /// The error object of a JSON-RPC 2.0 response.
    /// </summary>
    public class JsonRpcError
    {
        [JsonProperty("code")]
        public JsonRpcErrorCode Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
