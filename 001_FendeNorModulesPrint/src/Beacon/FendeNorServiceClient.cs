/*
 * Posts print job metadata and raw-data requests as JSON to a local service, and asks for that
 * service's base address and a customer id over a named pipe on the local machine. Both pipe
 * values are fetched lazily, so the first read of either property makes the pipe round trip, and a
 * pipe failure shows up there as an ApplicationException. Each request URI is resolved against the
 * service URI and serialized with Newtonsoft.Json. Any non-success status is raised by
 * EnsureSuccessStatusCode.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Beacon.Contracts;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FendeNor.Modules.Print.Beacon;

/// <summary>
/// Body for the raw-data endpoint; PrintScoutIntegration fills IppAttributes with a base64-encoded
/// IPP request message.
/// </summary>
public class UpdateJobRawDataRequest
{
    public string Owner { get; set; }
    public string DocumentName { get; set; }
    public string RawDataFilename { get; set; }
    public string IppAttributes { get; set; }
}

internal class FendeNorServiceClient : IFendeNorServiceClient
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<FendeNorServiceClient> _logger;
    private readonly Lazy<Guid> _customerId;
    private readonly Lazy<Uri> _serviceUri;
    /// <summary>
    /// With these converters, Version values are written as strings such as "2.0" and enums are
    /// written by name rather than by number.
    /// </summary>
    private static readonly JsonConverter[] _customJsonConverter = new JsonConverter[]{new VersionConverter(), new StringEnumConverter()};

    public FendeNorServiceClient(HttpClient httpClient, ILogger<FendeNorServiceClient> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // PublicationOnly mode does not cache a factory exception, so a failed pipe call is
        // retried on the next access.
        _customerId = new(GetFendeNorServiceCustomerId, LazyThreadSafetyMode.PublicationOnly);
        _serviceUri = new(GetFendeNorServiceUri, LazyThreadSafetyMode.PublicationOnly);
    }

    public Guid FendeNorServiceCustomerId => _customerId.Value;
    public Uri FendeNorServiceUri => _serviceUri.Value;

    public async Task UpdateJobMetaDataAsync(Guid jobGuid, Job job)
    {
        Uri remoteUri = new(FendeNorServiceUri, $"JobMetaData/{jobGuid}");
        var response = await _httpClient.PostAsync(remoteUri, HttpContentFrom(job));
        response.EnsureSuccessStatusCode();
    }

    public async Task UpdateJobRawDataAsync(Guid jobGuid, UpdateJobRawDataRequest request)
    {
        Uri remoteUri = new(FendeNorServiceUri, $"JobRawData/{jobGuid}");
        var response = await _httpClient.PostAsync(remoteUri, HttpContentFrom(request));
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// The reply must be "base_uri &lt;uri&gt;"; Split with a limit of 2 keeps everything after the
    /// first space. Any other reply throws inside CallFendeNorService's try, so the caller sees the
    /// generic failure instead.
    /// </summary>
    private Uri GetFendeNorServiceUri() => CallFendeNorService("GetLocalServiceUri", reply => reply.StartsWith("base_uri ") ? new Uri(reply.Split(" ".ToCharArray(), 2).Last()) : throw new ApplicationException($"GetLocalServiceUri returns '{reply}'"));

    private Guid GetFendeNorServiceCustomerId() => CallFendeNorService("GetCustomerId", reply => reply.StartsWith("customer_id ") ? new Guid(reply.Split(" ".ToCharArray(), 2).Last()) : throw new ApplicationException($"GetCustomerId returns '{reply}'" ));
 
    private T CallFendeNorService<T>(string method, Func<string,T> replyParser)
    {
        // A new pipe connection is opened and disposed on every call; "." names the local machine.
        using var pipeClient = new NamedPipeClientStream(".", "SppSessionTicketGrantingPipe", PipeDirection.InOut);
        using var pipeReader = new StreamReader(pipeClient);

        // The request is the method name followed by a colon and two newlines, and exactly one
        // reply line is read back.
        var request = Encoding.UTF8.GetBytes(method+":\n\n");
        try
        {
            // The code waits at most 1000 ms for the pipe server, and a timeout lands in the catch
            // like any other failure.
            pipeClient.Connect(1000);
            pipeClient.Write(request, 0, request.Length);
            return replyParser(pipeReader.ReadLine());

        }
        catch (Exception ex)
        {
            // The cause is only written to the debug log, and the thrown ApplicationException
            // carries the fixed message with no inner exception.
            _logger.LogDebug("[PrintScoutIntegration.CallFendeNorService] Exception " + ex.Message);
            throw new ApplicationException("Failed to Call FendeNorService");
        }
    }
    
    /// <summary>
    /// Produces UTF-8 JSON bytes labelled with the application/json content type.
    /// </summary>
    private ByteArrayContent HttpContentFrom(Object obj)
    {
        string json = JsonConvert.SerializeObject(obj, _customJsonConverter );
        return new ByteArrayContent(Encoding.UTF8.GetBytes(json)){Headers = {ContentType = new MediaTypeHeaderValue("application/json")}};
    }
}
