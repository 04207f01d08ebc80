// Stand-in for the clientless agent's AgentJsonUtil: JSON to objects (property names without case).
using System.Text.Json;

namespace ElteLix.PrintAgent.Util
{
    public static class AgentJsonUtil
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
    }
}
