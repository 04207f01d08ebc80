namespace Evritro.Mps.JsonRpc.WebSockets
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading.Tasks;

    public partial class WebSocketExchangeServer
    {
        sealed partial class WebSocketSession
        {
            public WebSocketSession(WebSocketExchangeServer server, IWebSocket webSocket)
            {
                this._server = server;
                this._webSocket = webSocket;
                this._properties = new ConcurrentDictionary<string, string>();
                this._authenticateClientTask = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                this.ID = Guid.NewGuid().ToString("N");

                webSocket.OnMessage += this.OnMessage;
                webSocket.OnClose += this.OnClose;
                webSocket.OnError += this.OnError;
            }
        }
    }
}
