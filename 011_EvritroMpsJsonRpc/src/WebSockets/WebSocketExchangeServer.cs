namespace Evritro.Mps.JsonRpc.WebSockets
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public partial class WebSocketExchangeServer : IConnectionSessionHost, IWebSocketSessionManager
    {
        static int lastThreadCountUpdate = Environment.TickCount;
        WebSocketServer webSocketServer;
        readonly IAuthorizationValidator authorizationValidator;
        readonly ConcurrentDictionary<string, WebSocketSession> webSocketSessions = new ConcurrentDictionary<string, WebSocketSession>();
        readonly ConcurrentDictionary<int, RpcMessageEntry> pendingRequests = new ConcurrentDictionary<int, RpcMessageEntry>();
        readonly SessionSelector localSessionSelector = new SessionSelector();
        static int lastWorkerThreadCount;
        TimeSpan sendTimeOut = TimeSpan.FromSeconds(15.0);

        public WebSocketExchangeServer(string listeningUri, IAuthorizationValidator validator = null, int connectionLimit = 250, TimeSpan? waitTime = null)
        {
            this.ListeningUri = new Uri(listeningUri);
            this.authorizationValidator = validator;
            this.ConnectionLimit = connectionLimit;
            this.WaitTime = waitTime ?? TimeSpan.FromSeconds(1);
        }

        public Uri ListeningUri { get; }

        public int ListeningPort => this.ListeningUri.Port;

        public string ListeningPath => this.ListeningUri.AbsolutePath;

        public TimeSpan SendTimeout
        {
            get
            {
                return this.sendTimeOut;
            }
            set
            {
                if (value > TimeSpan.Zero)
                {
                    this.sendTimeOut = value;
                }
            }
        }

        public int ConnectionLimit { get; }

        public int WorkerThreadLimit { get; set; }

        public TimeSpan WaitTime { get; }

        public void Start()
        {
            this.webSocketServer = new WebSocketServer(this, this.ListeningUri);
            this.webSocketServer.Start();
            Logger.Info("[WebSocketExchangeServer.Start] Websocket started. Listening on {0}", this.ListeningUri);
        }

        public void Stop()
        {
            this.webSocketServer.Stop();
            Logger.Info("[WebSocketExchangeServer.Stop] Websocket stopped");
        }

        public event EventHandler<ConnectionSessionEventArgs> SessionAdded;

        public event EventHandler<ConnectionSessionEventArgs> SessionRemoved;

        public event EventHandler<SessionRejectedEventArgs> SessionRejected;

        public int SessionCount => this.webSocketSessions.Count;

        public IEnumerable<string> ListSessions()
        {
            return this.webSocketSessions.Keys;
        }

        public IEnumerable<IConnectionSession> ListSessionDetails()
        {
            return this.webSocketSessions.Values;
        }

        public IConnectionSession GetSession(string sessionId)
        {
            return this.GetSessionInternal(sessionId);
        }

        public bool ContainsSession(string sessionId)
        {
            return this.webSocketSessions.ContainsKey(sessionId);
        }

        public void CloseSession(string sessionId)
        {
            this.webSocketSessions.TryGetValue(sessionId, out var session);
            session?.Close();
        }

        public string FindSessionId(string route, RouteSelection routeSelection)
        {
            return this.localSessionSelector.SelectSession(this, route, routeSelection);
        }

        public IJsonRpcExchange GetJsonRpcExchange(string routingKey, RouteSelection routeSelection)
        {
            return new RoutableJsonRpcExchange(this, routingKey, routeSelection);
        }

        public bool AllowConnection(out HttpStatusCode? httpStatusCode, out string errorMessage)
        {
            SessionRejectionReason? rejectionReason = null;
            httpStatusCode = null;
            errorMessage = null;

            if (this.SessionCount >= this.ConnectionLimit)
            {
                rejectionReason = SessionRejectionReason.AtConnectionLimit;
            }
            else if (this.WorkerThreadLimit > 0
                     && GetWorkerThreadCount() > this.WorkerThreadLimit)
            {
                rejectionReason = SessionRejectionReason.AtWorkerThreadLimit;
            }

            if (rejectionReason.HasValue)
            {
                this.SessionRejected?.Invoke(this, new SessionRejectedEventArgs(rejectionReason.Value));
                httpStatusCode = HttpStatusCode.ServiceUnavailable;
                errorMessage = rejectionReason.ToString();
                return false;
            }
            else
            {
                return true;
            }
        }

        public async Task HandOverAsync(IWebSocket websocket)
        {
            var newSession = new WebSocketSession(this, websocket);
            
            if (await newSession.AuthenticateClientAsync())
            {
                this.AddWebSocketSession(newSession);
            }
        }

        WebSocketSession GetSessionInternal(string routingKey)
        {
            if (!this.webSocketSessions.TryGetValue(routingKey ?? string.Empty, out var session))
                return null;
            return session;
        }

        void OnResponseArrive(JsonRpcResponse response)
        {
            if (this.pendingRequests.TryRemove(response.Id, out var msgEntry))
            {
                msgEntry.Response = response;
                msgEntry.ReadyEvent.Set();
            }
            else
            {
                Logger.Error("[WebSocketExchangeServer.OnResponseArrive] Unsolicited response received. Id:{0}", response.Id);
            }
        }

        void AddWebSocketSession(WebSocketSession session)
        {
            this.webSocketSessions[session.RoutingKey] = session;
            this.SessionAdded?.Invoke(this, new ConnectionSessionEventArgs(session));
            Logger.Info($"[WebSocketExchangeServer.AddWebSocketSession] Authenticated session count:{this.webSocketSessions.Count}");
        }

        void RemoveWebSocketSession(WebSocketSession session)
        {
            if (session.RoutingKey == null)
                return;
            this.webSocketSessions.TryRemove(session.RoutingKey ?? string.Empty, out var removedSession);
            if (removedSession != null)
            {
                if (removedSession.ID == session.ID)
                {
                    Logger.Info("[WebSocketExchangeServer] Session removed : " + session.RoutingKey);
                    this.SessionRemoved?.Invoke(this, new ConnectionSessionEventArgs(removedSession));
                }
                else
                {
                    this.webSocketSessions.TryAdd(removedSession.RoutingKey, removedSession);
                }
            }
            else
            {
                Logger.Warning("[WebSocketExchangeServer.RemoveWebSocketSession] '{0}' already removed.", session.RoutingKey);
            }
        }

        void BroadCast(string route, string request)
        {
            var sentCount = 0;
            foreach (var session in this.webSocketSessions.Where(x => x.Key.StartsWith(route)).Select(x => x.Value))
            {
                try
                {
                    session.SendString(request);
                    sentCount++;
                }
                catch
                {
                }
            }

            Logger.Info($"[WebSocketExchangeServer.BroadCast] Message posted to {route}, Connection count:{sentCount}");
        }

        static int GetWorkerThreadCount()
        {
            if (Environment.TickCount - lastThreadCountUpdate > 2000)
            {
                ThreadPool.GetMaxThreads(out var max, out var min);
                ThreadPool.GetAvailableThreads(out var available, out min);
                lastWorkerThreadCount = max - available;
                lastThreadCountUpdate = Environment.TickCount;
            }

            return lastWorkerThreadCount;
        }

        sealed class RoutableJsonRpcExchange : IJsonRpcExchange
        {
            readonly WebSocketExchangeServer _server;
            readonly string _routingKey;
            readonly RouteSelection _routeSelection;

            public RoutableJsonRpcExchange(WebSocketExchangeServer server, string routingKey, RouteSelection routeSelection)
            {
                this._server = server;
                this._routingKey = routingKey;
                this._routeSelection = routeSelection;
                this.Name = routingKey;
            }

            public string Name { get; }

            public JsonRpcResponse SendToRemote(JsonRpcRequest request)
            {
                Logger.Info($"[RoutableJsonRpcExchange.SendToRemote] method:{request.Method}, routingKey:{this._routingKey}, strategy:{this._routeSelection}");

                if (this._routeSelection == RouteSelection.Broadcast)
                {
                    request.Id = 0;
                    this._server.BroadCast(this._routingKey, JsonConvert.SerializeObject(request));
                    return new JsonRpcResponse() { Id = 0 };
                }

                var sessionId = this._server.FindSessionId(this._routingKey, this._routeSelection);
                var session = this._server.GetSessionInternal(sessionId);

                if (session == null)
                {
                    var message = "The specified session is not found: " + this._routingKey;
                    Logger.Info($"[RoutableJsonRpcExchange.SendToRemote] {message}");
                    throw new JsonRpcException(message, new KeyNotFoundException()) { Code = 1 };
                }

                var json = JsonConvert.SerializeObject(request);
                using (var msgEntry = new RpcMessageEntry(request))
                {
                    this._server.pendingRequests[request.Id] = msgEntry;
                    session.SendString(json);

                    if (msgEntry.ReadyEvent.Wait(this._server.SendTimeout))
                    {
                        return msgEntry.Response;
                    }

                    this._server.pendingRequests.TryRemove(request.Id, out _);
                    var message = "Timed out waiting for client to respond: " + this._routingKey;
                    Logger.Info($"[RoutableJsonRpcExchange.SendToRemote] {message}");
                    throw new JsonRpcException(message, new TimeoutException());
                }
            }

            public void AddRemoteRequestHandler(IJsonRequestHandler handler)
            {
                throw new NotSupportedException();
            }
        }

        sealed class RpcMessageEntry : IDisposable
        {
            public DateTime Timestamp;
            public JsonRpcRequest Request;
            public JsonRpcResponse Response;
            public readonly ManualResetEventSlim ReadyEvent = new ManualResetEventSlim();

            public RpcMessageEntry(JsonRpcRequest request)
            {
                this.Timestamp = DateTime.UtcNow;
                this.Request = request;
            }

            public void Dispose()
            {
                this.ReadyEvent.Dispose();
            }
        }

        sealed partial class WebSocketSession : IConnectionSession
        {
            bool _authorized;
            readonly TaskCompletionSource<bool> _authenticateClientTask;
            readonly WebSocketExchangeServer _server;
            readonly IWebSocket _webSocket;
            readonly System.Collections.Generic.IDictionary<string, string> _properties;

            string IConnectionSession.SessionId => this.RoutingKey;
            string IConnectionSession.Tag => this.ID;
            DateTime IConnectionSession.StartTimeUtc { get; } = DateTime.UtcNow;
            IDictionary<string, string> IConnectionSession.Properties => this._properties;

            public string RoutingKey { get; private set; }
            public string ID { get; }

            void SetAdditionalInfo(string json)
            {
                try
                {
                    if (string.IsNullOrEmpty(json)) return;

                    foreach (KeyValuePair<string, JToken> prop in JObject.Parse(json))
                    {
                        this._properties[prop.Key] = Convert.ToString(prop.Value);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warning($"[WebSocketSession.SetProperties] Failed parsing client's additional info. Exception:{ex.Message}");
                }
            }

            public async Task<bool> AuthenticateClientAsync()
            {
                this._webSocket.SendAsync(System.Text.Encoding.UTF8.GetBytes(Constants.RoutingKeyPlease));

                var authenticationTimeout = 30000;
                var authenticationTask = this._authenticateClientTask.Task;
                if (await Task.WhenAny(authenticationTask, Task.Delay(authenticationTimeout)) == authenticationTask)
                {
                    return authenticationTask.Result;
                }

                Logger.Warning($"[WebSocketSession.AuthenticateClientAsync] Client authentication timed out in {authenticationTimeout} ms");
                this._webSocket.CloseAsync(Constants.Forbidden);

                return false;
            }

            void OnMessage(object sender, MessageEventArgs e)
            {
                if (e.IsText)
                {
                    if (this._authorized)
                    {
                        JsonRpcResponse response;

                        try
                        {
                            response = JsonConvert.DeserializeObject<JsonRpcResponse>(e.ReadAsString());
                        }
                        catch (Exception ex)
                        {
                            response = new JsonRpcResponse()
                            {
                                Error = new JsonRpcError()
                                {
                                    Code = JsonRpcErrorCode.ParserError,
                                    Message = ex.Message
                                }
                            };
                        }

                        this._server.OnResponseArrive(response);
                    }
                    else
                    {
                        Logger.Warning("[WebSocketSession.OnMessage] Skip unauthorized request");
                    }

                    return;
                }

                if (e.IsBinary)
                {
                    try
                    {
                        var incoming = System.Text.Encoding.UTF8.GetString(e.RawData).Split('\n');
                        if (incoming[0].StartsWith(Constants.RoutingKeyPrefix))
                        {
                            var auth = incoming.Skip(1).FirstOrDefault();
                            if (this._server.authorizationValidator?.ValidateAuthorization(auth, incoming[0]) == false)
                            {
                                throw new UnauthorizedAccessException("Unauthorized session: " + incoming[0]);
                            }

                            this._authorized = true;

                            this.RoutingKey = incoming[0].Substring(Constants.RoutingKeyPrefix.Length);

                            var additionalInfo = string.Join("\n", incoming.Skip(2));
                            this.SetAdditionalInfo(additionalInfo);

                            // HandOverAsync adds the session once this task completes.
                            this._authenticateClientTask.TrySetResult(this._authorized);
                            Logger.Info($"[WebSocketSession.OnMessage] Session added. RoutingKey:{this.RoutingKey}, AdditionalInfo:{additionalInfo}");
                        }
                        else
                        {
                            Logger.Warning($"[WebSocketSession.OnMessage] Unsolicited binary message received, length={e.RawData.Length}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning($"[WebSocketSession.OnMessage] Session {Constants.Forbidden}: {ex.Message}");
                        this._authenticateClientTask.TrySetResult(false);
                        this._webSocket.CloseAsync(Constants.Forbidden);
                    }

                    return;
                }
            }

            void OnClose(object sender, CloseEventArgs e)
            {
                this._server.RemoveWebSocketSession(this);
            }

            void OnError(object sender, ErrorEventArgs e)
            {
                this._server.RemoveWebSocketSession(this);
            }
            
            public void SendString(string data)
            {
                this._webSocket.SendAsync(data);
            }

            public void Close()
            {
                this._webSocket.CloseAsync();
            }
        }
    }
}
