using System;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Evritro.Mps.JsonRpc.WebSockets
{
    public class WebSocketServer
    {
        readonly IWebSocketSessionManager _websocketSessionManager;
        readonly Uri _listeningUri;
        HttpListener _listener;
        bool _listenerStopRequested;

        public WebSocketServer(IWebSocketSessionManager websocketSessionManager, Uri listeningUri)
        {
            this._websocketSessionManager = websocketSessionManager ?? throw new ArgumentNullException(nameof(websocketSessionManager));
            this._listeningUri = listeningUri ?? throw new ArgumentNullException(nameof(listeningUri));
        }
        
        public void Start()
        {
            var listeningUri = ((this._listeningUri.Scheme == Uri.UriSchemeHttps || this._listeningUri.Scheme == "wss") ? "https://" : "http://")
                             + this._listeningUri.Authority + this._listeningUri.LocalPath.TrimEnd('/') + "/";

            listeningUri = listeningUri.Replace("://localhost:", "://*:"); // auto wildcard

            this._listener = new HttpListener();
            this._listener.Prefixes.Add(listeningUri);
            this._listener.Start();
            ListenerRoutine();
        }

        public void Stop()
        {
            this._listenerStopRequested = true;
            this._listener?.Stop();
        }

        async Task ListenerRoutine()
        {
            while (true)
            {
                try
                {
                    var ctx = await this._listener.GetContextAsync();
                    if (ctx.Request.IsWebSocketRequest)
                    {
                        if (this._websocketSessionManager.AllowConnection(out var status, out var statusMessage) == false)
                        {
                            ctx.Response.StatusCode = (int)(status ?? HttpStatusCode.ServiceUnavailable);
                            if (!string.IsNullOrEmpty(statusMessage))
                            {
                                ctx.Response.ContentType = "text/plain";
                                var responseBuffer = Encoding.UTF8.GetBytes(statusMessage);
                                ctx.Response.ContentLength64 = responseBuffer.Length;
                                await ctx.Response.OutputStream.WriteAsync(responseBuffer, 0, responseBuffer.Length);
                            }
                            ctx.Response.Close();
                            continue;
                        }

                        var nctx = await ctx.AcceptWebSocketAsync(null, TimeSpan.FromMinutes(1));
                        this._websocketSessionManager.HandOverAsync(new WebSocketWrapper(nctx.WebSocket));
                    }
                    else
                    {
                        ctx.Response.Close();
                    }
                }
                catch (HttpListenerException ex)
                {
                    if (this._listenerStopRequested)
                    {
                        Logger.Info("[WebSocketSessionManager.ListenerRoutine] Stopped");
                        break;
                    }

                    Logger.Error("[WebSocketSessionManager.ListenerRoutine] HttpListenerException exit. {0}", ex.Message);
                    if (!this._listener.IsListening) break;
                }
                catch (Exception ex)
                {
                    Logger.Error("[WebSocketSessionManager.ListenerRoutine] exception exit. {0}", ex.Message);
                    if (this._listenerStopRequested || !this._listener.IsListening) break;
                }
            }
        }

        class WebSocketWrapper : WebSocketBase
        {
            public WebSocketWrapper(System.Net.WebSockets.WebSocket webSocket)
            {
                this._innerWebSocket = webSocket;
                Interlocked.Exchange(ref this._state, (int)WebSocketBaseState.Connected);
                this.StartReceiver();
            }
        }
    }
}
