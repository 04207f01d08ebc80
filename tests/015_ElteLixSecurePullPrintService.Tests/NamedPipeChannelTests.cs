using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Xunit;

namespace ElteLix.SecurePullPrint.Service.Tests
{
    public class NamedPipeChannelTests
    {
        /// <summary>The request and reply as 001's FendeNorServiceClient sends and reads them.</summary>
        private static string Call(string pipeName, string method)
        {
            using var pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            using var pipeReader = new StreamReader(pipeClient);
            var request = Encoding.UTF8.GetBytes(method + ":\n\n");
            pipeClient.Connect(5000);
            pipeClient.Write(request, 0, request.Length);
            return pipeReader.ReadLine();
        }

        [Fact]
        public void AnswersServiceUriAndCustomerIdInTheClientsForm()
        {
            var pipeName = "SppTest" + Guid.NewGuid().ToString("N");
            var customerId = Guid.NewGuid();
            NamedPipeChannel.PipeName = pipeName;
            NamedPipeChannel.LocalServiceUri = new Uri("http://localhost:5123/FendeNorService/");
            NamedPipeChannel.CustomerId = () => customerId;

            using (new NamedPipeChannel())
            {
                Assert.Equal("base_uri http://localhost:5123/FendeNorService/", Call(pipeName, "GetLocalServiceUri"));
                Assert.Equal("customer_id " + customerId, Call(pipeName, "GetCustomerId"));
                Assert.StartsWith("error ", Call(pipeName, "GetSomethingElse"));
            }
        }
    }
}
