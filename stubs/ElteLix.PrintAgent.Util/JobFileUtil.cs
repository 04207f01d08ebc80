// Stand-in for the clientless agent's JobFileUtil: fetches a job's print data from where the job says it is.
using System;
using System.IO;
using System.Net.Http;

namespace ElteLix.PrintAgent.Util
{
    public static class JobFileUtil
    {
        public static byte[] Download(Job job, LogicalPrinter printer)
        {
            var location = job.PrintJob?.DataUrl;
            if (string.IsNullOrEmpty(location))
                throw new InvalidOperationException($"Job {job.PrintJob?.Id} names no print data.");
            if (Uri.TryCreate(location, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) })
                    return client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
            }
            return File.ReadAllBytes(uri != null && uri.IsFile ? uri.LocalPath : location);
        }
    }
}
