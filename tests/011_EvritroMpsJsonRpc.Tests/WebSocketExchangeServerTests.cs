using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Evritro.Mps.JsonRpc.WebSockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evritro.Mps.JsonRpc.Tests
{
    public sealed class WebSocketExchangeServerTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly WebSocketExchangeServer _server;
        private readonly Uri _clientUri;
        private readonly List<ClientWebSocket> _clients = new List<ClientWebSocket>();
        private readonly List<string> _added = new List<string>();

        public WebSocketExchangeServerTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _server = new WebSocketExchangeServer($"ws://127.0.0.1:{port}/rpc", new KeyValidator(), connectionLimit: 1);
            _server.SessionAdded += (_, e) => { lock (_added) _added.Add(e.Session.SessionId); };
            _server.Start();
            _clientUri = new Uri($"ws://127.0.0.1:{port}/rpc/");
        }

        public void Dispose()
        {
            _clients.ForEach(c => c.Dispose());
            _server.Stop();
        }

        [Fact]
        public async Task ClientWithValidKeyJoinsAndAnswersRequests()
        {
            var client = await JoinAsync("printer-1", "secret", "{\"site\":\"Oslo\"}");
            await WaitUntil(() => _server.SessionCount == 1);

            var session = _server.GetSession("printer-1");
            Assert.Equal("Oslo", session.Properties["site"]);

            // The client answers the request it receives with the method name and parameter.
            var answer = Task.Run(async () =>
            {
                var request = JObject.Parse(await ReceiveTextAsync(client));
                var reply = new JObject { ["jsonrpc"] = "2.0", ["id"] = request["id"], ["result"] = request["method"] + ":" + request["params"]![0] };
                await client.SendAsync(Encoding.UTF8.GetBytes(reply.ToString()), WebSocketMessageType.Text, true, CancellationToken.None);
            });

            var exchange = _server.GetJsonRpcExchange("printer", RouteSelection.FirstMatched);
            var response = await Task.Run(() => exchange.SendToRemote(new JsonRpcRequest { Id = 7, Method = "getStatus", Params = new JArray("tray1") }));
            await answer;

            Assert.Equal(7, response.Id);
            Assert.Null(response.Error);
            Assert.Equal("getStatus:tray1", (string)response.Result);
            Assert.Equal(new[] { "printer-1" }, _added);

            // Closing from the client removes the session.
            await client.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            await WaitUntil(() => _server.SessionCount == 0);
        }

        [Fact]
        public async Task ClientWithInvalidKeyIsRefused()
        {
            var client = await JoinAsync("printer-2", "wrong", "");
            using (var cts = new CancellationTokenSource(Timeout))
                Assert.Equal(WebSocketMessageType.Close, (await client.ReceiveAsync(new byte[16], cts.Token)).MessageType);
            await Task.Delay(300);

            Assert.Equal(0, _server.SessionCount);
            Assert.Empty(_added);
            var error = Assert.Throws<JsonRpcException>(() =>
                _server.GetJsonRpcExchange("printer-2", RouteSelection.Exact).SendToRemote(new JsonRpcRequest { Id = 1, Method = "x" }));
            Assert.Equal(1, error.Code);
        }

        [Fact]
        public async Task ConnectionPastTheLimitGets503()
        {
            SessionRejectionReason? rejected = null;
            _server.SessionRejected += (_, e) => rejected = e.Reason;
            await JoinAsync("printer-1", "secret", "");
            await WaitUntil(() => _server.SessionCount == 1);

            var second = new ClientWebSocket();
            _clients.Add(second);
            second.Options.CollectHttpResponseDetails = true;
            await Assert.ThrowsAsync<WebSocketException>(() => second.ConnectAsync(_clientUri, CancellationToken.None));

            Assert.Equal(HttpStatusCode.ServiceUnavailable, second.HttpStatusCode);
            Assert.Equal(SessionRejectionReason.AtConnectionLimit, rejected);
        }

        private async Task<ClientWebSocket> JoinAsync(string routingKey, string auth, string properties)
        {
            var client = new ClientWebSocket();
            _clients.Add(client);
            using var cts = new CancellationTokenSource(Timeout);
            await client.ConnectAsync(_clientUri, cts.Token);

            var buffer = new byte[256];
            var question = await client.ReceiveAsync(buffer, cts.Token);
            Assert.Equal("RoutingKeyPlease", Encoding.UTF8.GetString(buffer, 0, question.Count));

            var hello = Encoding.UTF8.GetBytes($"RoutingKey:{routingKey}\n{auth}\n{properties}");
            await client.SendAsync(hello, WebSocketMessageType.Binary, true, cts.Token);
            return client;
        }

        private static async Task<string> ReceiveTextAsync(ClientWebSocket client)
        {
            using var cts = new CancellationTokenSource(Timeout);
            var buffer = new byte[4096];
            var result = await client.ReceiveAsync(buffer, cts.Token);
            Assert.Equal(WebSocketMessageType.Text, result.MessageType);
            return Encoding.UTF8.GetString(buffer, 0, result.Count);
        }

        private static async Task WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                await Task.Delay(20);
            }
        }

        private sealed class KeyValidator : IAuthorizationValidator
        {
            public bool ValidateAuthorization(string auth, string tag) => auth == "secret" && tag.StartsWith("RoutingKey:");
        }
    }
}
