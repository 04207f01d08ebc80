namespace Evritro.Mps.JsonRpc
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// A JSON-RPC 2.0 response: either <see cref="Result"/> or <see cref="Error"/> is set.
    /// </summary>
    public class JsonRpcResponse : IJsonRpcError
    {
        [JsonProperty("jsonrpc")]
        public string JsonRpc { get; set; } = "2.0";

        [JsonProperty("result", NullValueHandling = NullValueHandling.Ignore)]
        public JToken Result { get; set; }

        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public JsonRpcError Error { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
