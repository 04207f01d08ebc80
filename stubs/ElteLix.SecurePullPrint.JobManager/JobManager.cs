// Stand-in for ElteLix.SecurePullPrint.JobManager.JobManager (maker's library, not in the repository): the held
// jobs of this machine. Its job receiver stands in for the service's local service, which takes the jobs of the print
// module (001): an HttpListener on a free loopback port that takes POST JobMetaData/{guid} and POST JobRawData/{guid}
// (JSON) and keeps each job in JobsFolder/{guid}: the two bodies as JobMetaData.json and JobRawData.json, and a copy
// of the job file that JobRawData names (RawDataFilename).
using System;
using System.IO;
using System.Net;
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
            _receiver = LoopbackListener.Start(ReceiveAsync, out var uri);
            return uri;
        }

        private static async Task<int> ReceiveAsync(HttpListenerRequest request)
        {
            var segments = request.Url.AbsolutePath.Trim('/').Split('/');
            if (request.HttpMethod != "POST" || segments.Length != 2 || (segments[0] != "JobMetaData" && segments[0] != "JobRawData") || !Guid.TryParse(segments[1], out var guid))
            {
                return 404;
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
            return 200;
        }

        public void Dispose() => _receiver?.Close();
    }
}
