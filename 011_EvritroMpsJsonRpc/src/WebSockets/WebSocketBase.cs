namespace Evritro.Mps.JsonRpc.WebSockets
{
    using System;
    using System.IO;
    using System.Net.WebSockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Event-driven wrapper of a <see cref="System.Net.WebSockets.WebSocket"/>: a receive loop raises the
    /// events, and sends are queued one at a time as the inner socket requires.
    /// </summary>
    public abstract class WebSocketBase : IWebSocket
    {
        protected System.Net.WebSockets.WebSocket _innerWebSocket;
        protected int _state = (int)WebSocketBaseState.Created;
        readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        public event EventHandler<OpenEventArgs> OnOpen;

        public event EventHandler<CloseEventArgs> OnClose;

        public event EventHandler<MessageEventArgs> OnMessage;

        public event EventHandler<ErrorEventArgs> OnError;

        public WebSocketBaseState State => (WebSocketBaseState)this._state;

        public Task SendAsync(string message)
        {
            return this.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text);
        }

        public Task SendAsync(byte[] data)
        {
            return this.SendAsync(data, WebSocketMessageType.Binary);
        }

        public async Task CloseAsync(string reason = null)
        {
            var previous = Interlocked.CompareExchange(ref this._state, (int)WebSocketBaseState.Disconnecting, (int)WebSocketBaseState.Connected);
            if (previous != (int)WebSocketBaseState.Connected)
            {
                return;
            }

            await this._sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // The receive loop sees the peer's close reply and raises OnClose.
                await this._innerWebSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, reason, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception)
            {
                this.RaiseError();
            }
            finally
            {
                this._sendLock.Release();
            }
        }

        protected void StartReceiver()
        {
            this.OnOpen?.Invoke(this, new OpenEventArgs());
            Task.Run(this.ReceiveLoop);
        }

        async Task SendAsync(byte[] data, WebSocketMessageType messageType)
        {
            await this._sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (this.State != WebSocketBaseState.Connected)
                {
                    throw new InvalidOperationException("WebSocket is not connected: " + this.State);
                }

                await this._innerWebSocket.SendAsync(new ArraySegment<byte>(data), messageType, true, CancellationToken.None).ConfigureAwait(false);
            }
            finally
            {
                this._sendLock.Release();
            }
        }

        async Task ReceiveLoop()
        {
            var buffer = new byte[8192];
            try
            {
                while (true)
                {
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await this._innerWebSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                            message.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await this.CompleteCloseAsync().ConfigureAwait(false);
                            return;
                        }

                        this.OnMessage?.Invoke(this, new MessageEventArgs(result.MessageType == WebSocketMessageType.Text, message.ToArray()));
                    }
                }
            }
            catch (Exception)
            {
                Interlocked.Exchange(ref this._state, (int)WebSocketBaseState.Disconnected);
                this.RaiseError();
            }
        }

        async Task CompleteCloseAsync()
        {
            // Closed by the peer: answer its close frame before reporting.
            if (Interlocked.CompareExchange(ref this._state, (int)WebSocketBaseState.Disconnecting, (int)WebSocketBaseState.Connected) == (int)WebSocketBaseState.Connected)
            {
                await this._sendLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    await this._innerWebSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).ConfigureAwait(false);
                }
                catch
                {
                    // the peer may already be gone
                }
                finally
                {
                    this._sendLock.Release();
                }
            }

            Interlocked.Exchange(ref this._state, (int)WebSocketBaseState.Disconnected);
            this.OnClose?.Invoke(this, new CloseEventArgs());
        }

        void RaiseError()
        {
            this.OnError?.Invoke(this, new ErrorEventArgs());
        }
    }
}
