namespace Evritro.Mps.JsonRpc.WebSockets
{
    using System;
    using System.Threading.Tasks;

    public interface IWebSocket
    {
        event EventHandler<OpenEventArgs> OnOpen;

        event EventHandler<CloseEventArgs> OnClose;

        event EventHandler<MessageEventArgs> OnMessage;

        event EventHandler<ErrorEventArgs> OnError;

        WebSocketBaseState State { get; }

        Task SendAsync(string message);

        Task SendAsync(byte[] data);

        Task CloseAsync(string reason = null);
    }
}
