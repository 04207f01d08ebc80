using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Beacon.Contracts;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute;
using FendeNor.Modules.Print.Beacon;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FendeNor.Modules.Print.Tests
{
    /// <summary>
    /// Sends a job to the local service: the pipe names the service and customer, then the job is
    /// posted over HTTP. Both ends are opened here on this machine.
    /// </summary>
    public class LocalServiceTests
    {
        private static readonly Guid CustomerId = Guid.NewGuid();

        [Fact]
        public async Task SendJob_PostsMetaDataThenRawData_ToTheServiceThePipeNames()
        {
            var port = FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/fendenor/");
            listener.Start();
            var received = new List<(string Path, string Body)>();
            var server = Task.Run(async () =>
            {
                for (var i = 0; i < 2; i++)
                {
                    var context = await listener.GetContextAsync();
                    received.Add((context.Request.Url.AbsolutePath, await new StreamReader(context.Request.InputStream).ReadToEndAsync()));
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            });
            var pipe = ServePipe(2, method => method == "GetLocalServiceUri" ? $"base_uri http://127.0.0.1:{port}/fendenor/" : $"customer_id {CustomerId}");

            var integration = new PrintScoutIntegration(new FendeNorServiceClient(new HttpClient(), NullLogger<FendeNorServiceClient>.Instance),
                NullLogger<PrintScoutIntegration>.Instance);
            var job = new Job { SchemaVersion = new Version("2.0"), Identifier = Guid.NewGuid(), Source = JobSource.Windows, DocumentName = "report" };
            var attributes = new IppAttributeCollection { new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.NameWithoutLanguage, "job-name", "report") };

            await integration.SendJobAsync(job, "anna@example.org", "report", "/spool/7.pdf", attributes, "7");
            await Task.WhenAll(server, pipe).WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal(new[] { $"/fendenor/JobMetaData/{job.Identifier}", $"/fendenor/JobRawData/{job.Identifier}" }, received.Select(r => r.Path));
            var metaData = JObject.Parse(received[0].Body);
            Assert.Equal(CustomerId, (Guid)metaData["Customer"]);
            Assert.Equal("2.0", (string)metaData["SchemaVersion"]);
            Assert.Equal("Windows", (string)metaData["Source"]);
            var rawData = JObject.Parse(received[1].Body);
            Assert.Equal("anna@example.org", (string)rawData["Owner"]);
            Assert.Equal("/spool/7.pdf", (string)rawData["RawDataFilename"]);
            // A Validate-Job request (operation 4) holding job-name = "report" (name and value are length-prefixed).
            var packed = Convert.FromBase64String((string)rawData["IppAttributes"]);
            Assert.Equal((short)IppOperation.ValidateJob, BinaryPrimitives.ReadInt16BigEndian(packed.AsSpan(2)));
            Assert.Contains("job-name\0\u0006report", Encoding.UTF8.GetString(packed));
        }

        [Fact]
        public async Task SendJob_FailsBeforePosting_WhenThePipeAnswersOtherwise()
        {
            var pipe = ServePipe(1, _ => "error not-registered");
            var integration = new PrintScoutIntegration(new FendeNorServiceClient(new HttpClient(), NullLogger<FendeNorServiceClient>.Instance),
                NullLogger<PrintScoutIntegration>.Instance);

            var e = await Assert.ThrowsAsync<ApplicationException>(() =>
                integration.SendJobAsync(new Job { Identifier = Guid.NewGuid() }, "anna", "report", "/spool/7.pdf", new IppAttributeCollection(), "7"));
            Assert.Equal("Failed to Call FendeNorService", e.Message);
            await pipe.WaitAsync(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Answers the given number of pipe calls ("Method:" and a blank line) one after the other.
        /// </summary>
        private static Task ServePipe(int calls, Func<string, string> reply)
        {
            return Task.Run(async () =>
            {
                var server = NewPipeServer();
                for (var i = 0; i < calls; i++)
                {
                    await server.WaitForConnectionAsync();
                    // The next instance listens before this one closes, as a service's pipe does.
                    var next = i + 1 < calls ? NewPipeServer() : null;
                    using (server)
                    {
                        var reader = new StreamReader(server);
                        var method = (await reader.ReadLineAsync())?.TrimEnd(':');
                        while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                        {
                        }
                        await new StreamWriter(server) { AutoFlush = true }.WriteAsync(reply(method) + "\n");
                        // The client hangs up once it has read the reply.
                        await reader.ReadToEndAsync();
                    }
                    server = next;
                }
            });
        }

        private static NamedPipeServerStream NewPipeServer() =>
            new NamedPipeServerStream("SppSessionTicketGrantingPipe", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
