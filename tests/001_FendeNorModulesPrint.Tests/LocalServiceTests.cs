using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Pipes;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Beacon.Contracts;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.JobManager;
using ElteLix.SecurePullPrint.Service.Host;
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
    /// posted over HTTP. The secure-pull-print service's start opens both ends (its named pipe and
    /// the job manager's job receiver).
    /// </summary>
    public class LocalServiceTests
    {
        [Fact]
        public async Task SendJob_PutsMetaDataRawDataAndJobFile_InTheJobManagersFolder()
        {
            var jobFile = Path.GetTempFileName();
            File.WriteAllText(jobFile, "%PDF-1.7");
            var job = new Job { SchemaVersion = new Version("2.0"), Identifier = Guid.NewGuid(), Source = JobSource.Windows, DocumentName = "report" };
            var folder = Path.Combine(JobManager.JobsFolder, job.Identifier.ToString());
            using var jobManager = new JobManager();
            using var channel = SecurePullPrintService.OpenLocalService(jobManager);
            try
            {
                var integration = new PrintScoutIntegration(new FendeNorServiceClient(new HttpClient(), NullLogger<FendeNorServiceClient>.Instance),
                    NullLogger<PrintScoutIntegration>.Instance);
                var attributes = new IppAttributeCollection { new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.NameWithoutLanguage, "job-name", "report") };

                await integration.SendJobAsync(job, "anna@example.org", "report", jobFile, attributes, "7");

                var metaData = JObject.Parse(File.ReadAllText(Path.Combine(folder, "JobMetaData.json")));
                Assert.Equal(SecurePullPrintIdentity.Current.CustomerId, (Guid)metaData["Customer"]);
                Assert.Equal("2.0", (string)metaData["SchemaVersion"]);
                Assert.Equal("Windows", (string)metaData["Source"]);
                var rawData = JObject.Parse(File.ReadAllText(Path.Combine(folder, "JobRawData.json")));
                Assert.Equal("anna@example.org", (string)rawData["Owner"]);
                Assert.Equal(jobFile, (string)rawData["RawDataFilename"]);
                Assert.Equal("%PDF-1.7", File.ReadAllText(Path.Combine(folder, Path.GetFileName(jobFile))));
                // A Validate-Job request (operation 4) holding job-name = "report" (name and value are length-prefixed).
                var packed = Convert.FromBase64String((string)rawData["IppAttributes"]);
                Assert.Equal((short)IppOperation.ValidateJob, BinaryPrimitives.ReadInt16BigEndian(packed.AsSpan(2)));
                Assert.Contains("job-name\0\u0006report", Encoding.UTF8.GetString(packed));
            }
            finally
            {
                File.Delete(jobFile);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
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

        [Fact]
        public async Task CustomerId_IsAskedAgain_AfterAFailedCall()
        {
            var customer = Guid.NewGuid();
            var calls = 0;
            var pipe = ServePipe(2, _ => calls++ == 0 ? "error not-registered" : $"customer_id {customer}");
            var client = new FendeNorServiceClient(new HttpClient(), NullLogger<FendeNorServiceClient>.Instance);

            Assert.Throws<ApplicationException>(() => client.FendeNorServiceCustomerId);
            Assert.Equal(customer, client.FendeNorServiceCustomerId);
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
    }
}
