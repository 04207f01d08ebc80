// Part of the secure-pull-print stand-ins (not the maker's code): the HttpListener on a free loopback port that the
// stand-ins for the local service (the job receiver) and the cloud's sign-in answer on.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ElteLix.SecurePullPrint.JobManager
{
    public static class LoopbackListener
    {
        /// <summary>Starts listening at uri; each request gets the status code the handler gives, 400 when it throws.</summary>
        public static HttpListener Start(Func<HttpListenerRequest, Task<int>> answer, out Uri uri)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            uri = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
            probe.Stop();
            var listener = new HttpListener { Prefixes = { uri.AbsoluteUri } };
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    try
                    {
                        context.Response.StatusCode = await answer(context.Request);
                    }
                    catch (Exception)
                    {
                        context.Response.StatusCode = 400;
                    }
                    context.Response.Close();
                }
            });
            return listener;
        }
    }
}
