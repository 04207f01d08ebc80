namespace Evritro.Mps.JsonRpc
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// A JSON-RPC 2.0 request. The sender chooses <see cref="Id"/>; the response carries it back.
    /// </summary>
    public class JsonRpcRequest
    {
        [JsonProperty("jsonrpc")]
        public string JsonRpc { get; set; } = "2.0";

        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("params", NullValueHandling = NullValueHandling.Ignore)]
        public JToken Params { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
