// Stand-in for ElteLix.SecurePullPrint.JobManager.JobManager (maker's library, not in the repository): the held
// jobs of this machine. Its job receiver stands in for the service's local service, which takes the jobs of the print
// module (001): an HttpListener on a free loopback port that takes POST JobMetaData/{guid} and POST JobRawData/{guid}
// (JSON) and keeps each job in JobsFolder/{guid}: the two bodies as JobMetaData.json and JobRawData.json, and a copy
// of the job file that JobRawData names (RawDataFilename).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;

namespace ElteLix.SecurePullPrint.JobManager
{
    public class JobManager : IJobManager, IDisposable
    {
        private HttpListener _receiver;

        /// <summary>The received jobs, one folder per job guid.</summary>
        public static string JobsFolder { get; } = Path.Combine(Path.GetTempPath(), "ElteLix.SecurePullPrint.Jobs");

        /// <summary>Starts the job receiver on a free loopback port and returns its base address.</summary>
        public Uri StartReceiver()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var uri = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
            probe.Stop();
            _receiver = new HttpListener { Prefixes = { uri.AbsoluteUri } };
            _receiver.Start();
            var receiver = _receiver;
            Task.Run(async () =>
            {
                while (receiver.IsListening)
                {
                    var context = await receiver.GetContextAsync();
                    try
                    {
                        context.Response.StatusCode = await ReceiveAsync(context.Request) ? 200 : 404;
                    }
                    catch (Exception)
                    {
                        context.Response.StatusCode = 400;
                    }
                    context.Response.Close();
                }
            });
            return uri;
        }

        private static async Task<bool> ReceiveAsync(HttpListenerRequest request)
        {
            var segments = request.Url.AbsolutePath.Trim('/').Split('/');
            if (request.HttpMethod != "POST" || segments.Length != 2 || (segments[0] != "JobMetaData" && segments[0] != "JobRawData") || !Guid.TryParse(segments[1], out var guid))
            {
                return false;
            }

            var folder = Directory.CreateDirectory(Path.Combine(JobsFolder, guid.ToString())).FullName;
            var body = await new StreamReader(request.InputStream).ReadToEndAsync();
            File.WriteAllText(Path.Combine(folder, segments[0] + ".json"), body);
            if (segments[0] == "JobRawData")
            {
                using var json = JsonDocument.Parse(body);
                var jobFile = json.RootElement.GetProperty("RawDataFilename").GetString();
                File.Copy(jobFile, Path.Combine(folder, Path.GetFileName(jobFile)), true);
            }
            return true;
        }

        public void Dispose() => _receiver?.Close();
    }
}
