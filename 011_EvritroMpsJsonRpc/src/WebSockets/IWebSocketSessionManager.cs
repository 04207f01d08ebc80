namespace Evritro.Mps.JsonRpc.WebSockets
{
    using System.Net;
    using System.Threading.Tasks;

    public interface IWebSocketSessionManager
    {
        bool AllowConnection(out HttpStatusCode? httpStatusCode, out string errorMessage);

        Task HandOverAsync(IWebSocket websocket);
    }
}
