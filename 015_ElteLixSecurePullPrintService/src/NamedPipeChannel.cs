using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElteLix.SecurePullPrint.Core;

namespace ElteLix.SecurePullPrint.Service
{
    /// <summary>
    /// Named-pipe server that tells local programs (the print module) where the service listens and which
    /// customer it belongs to. A request is "&lt;Method&gt;:" followed by an empty line; the reply is one line:
    /// "base_uri &lt;uri&gt;" for GetLocalServiceUri, "customer_id &lt;guid&gt;" for GetCustomerId, else "error &lt;text&gt;".
    /// The server listens from construction until Dispose.
    /// </summary>
    public sealed class NamedPipeChannel : IDisposable
    {
        /// <summary>Pipe name of the channels created after it is set.</summary>
        public static string PipeName { get; set; } = "SppSessionTicketGrantingPipe";

        /// <summary>The base URI of the host's local service, answered to GetLocalServiceUri.</summary>
        public static Uri LocalServiceUri { get; set; }

        /// <summary>The customer id answered to GetCustomerId; by default this machine's registered customer.</summary>
        public static Func<Guid> CustomerId { get; set; } = () => SecurePullPrintIdentity.Current.CustomerId;

        private readonly string _pipeName;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly Task _listener;

        public NamedPipeChannel()
        {
            _pipeName = PipeName;
            _listener = Task.Run(() => ListenAsync(_cancellation.Token));
        }

        private async Task ListenAsync(CancellationToken cancellationToken)
        {
            Logger.Log($"[NamedPipeChannel] Listening on pipe '{_pipeName}'.");
            while (!cancellationToken.IsCancellationRequested)
            {
                var server = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await server.WaitForConnectionAsync(cancellationToken);
                }
                catch (Exception x)
                {
                    server.Dispose();
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        Logger.LogError(x, "[NamedPipeChannel] Waiting for a client failed.");
                    }
                    break;
                }

                _ = Task.Run(() => ServeAsync(server));
            }
        }

        private async Task ServeAsync(NamedPipeServerStream server)
        {
            using (server)
            {
                try
                {
                    var reader = new StreamReader(server, Encoding.UTF8, false, 1024, leaveOpen: true);
                    var request = await reader.ReadLineAsync();
                    string line;
                    while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync()))
                    {
                        // Lines up to the empty line belong to the request; none are used yet.
                    }

                    var reply = Encoding.UTF8.GetBytes(Answer(request) + "\n");
                    await server.WriteAsync(reply, 0, reply.Length);
                    await server.FlushAsync();
                }
                catch (IOException x)
                {
                    Logger.LogVerbose($"[NamedPipeChannel] Client went away: {x.Message}");
                }
            }
        }

        internal static string Answer(string request)
        {
            var method = request?.Split(':')[0].Trim();
            try
            {
                switch (method)
                {
                    case "GetLocalServiceUri":
                        return LocalServiceUri != null ? "base_uri " + LocalServiceUri.AbsoluteUri : "error no local service";
                    case "GetCustomerId":
                        return "customer_id " + CustomerId();
                    default:
                        return $"error unknown method '{method}'";
                }
            }
            catch (Exception x)
            {
                Logger.LogError(x, $"[NamedPipeChannel] {method} failed.");
                return "error " + x.Message;
            }
        }

        public void Dispose()
        {
            _cancellation.Cancel();
            try
            {
                _listener.Wait(TimeSpan.FromSeconds(2));
            }
            catch (AggregateException)
            {
            }
            _cancellation.Dispose();
        }
    }
}
