// Stand-in for the maker's IPP library: IPP operations over HTTP (RFC 8010/8011), with retries and job polling.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Evritro.Printing.Ipp.ActionMessages;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Value;
using Evritro.Printing.Ipp.Authentication;
using Evritro.Printing.Ipp.Formatters.Protocol;
using Evritro.Printing.Ipp.Message;
using Microsoft.Extensions.Logging;

namespace Evritro.Printing.Ipp
{
    public class IppClient
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<IppClient> _logger;
        private int _requestId;

        public IppClient(HttpClient client, ILogger<IppClient> logger)
        {
            _httpClient = client ?? throw new ArgumentNullException(nameof(client));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public IAuthenticationProvider DefaultAuthenticationProvider { get; } = new DefaultAuthenticationProvider();

        public virtual Task<IppResponseMessage> PostAsync(string requestUri, IppRequestMessage request, IAuthenticationProvider authenticationProvider = null,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, CancellationToken cancellationToken = default)
        {
            return PostAsync(new Uri(requestUri), request, authenticationProvider, completionOption, cancellationToken);
        }

        /// <summary>
        /// Posts the request to the printer (ipp: as http:, ipps: as https:, port 631 when none is
        /// given) and decodes the answer. HTTP and transport failures throw IppException.
        /// </summary>
        public virtual async Task<IppResponseMessage> PostAsync(Uri requestUri, IppRequestMessage request, IAuthenticationProvider authenticationProvider = null,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, CancellationToken cancellationToken = default)
        {
            using var httpRequest = new HttpRequestMessage(HttpMethod.Post, ToHttpUri(requestUri)) { Content = new IppContent(request) };
            if (authenticationProvider != null)
                await authenticationProvider.AuthenticateAsync(httpRequest, cancellationToken).ConfigureAwait(false);

            HttpResponseMessage httpResponse;
            try
            {
                httpResponse = await _httpClient.SendAsync(httpRequest, completionOption, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                throw new IppException(IppStatusCode.ServerErrorServiceUnavailable, $"{request.OperationId} to '{requestUri}' failed: {e.Message}", e);
            }

            using (httpResponse)
            {
                if (!httpResponse.IsSuccessStatusCode)
                {
                    var status = httpResponse.StatusCode == HttpStatusCode.Unauthorized ? IppStatusCode.ClientErrorNotAuthenticated
                        : httpResponse.StatusCode == HttpStatusCode.Forbidden ? IppStatusCode.ClientErrorForbidden
                        : IppStatusCode.ServerErrorServiceUnavailable;
                    throw new IppException(status, $"{request.OperationId} to '{requestUri}' returned HTTP {(int)httpResponse.StatusCode} {httpResponse.ReasonPhrase}");
                }

                await using var body = await httpResponse.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                var response = await new IppResponseMessageFormatter().ReadAsync(body, cancellationToken).ConfigureAwait(false);
                _logger.LogDebug($"{request.OperationId} [{request.RequestId}] to '{requestUri}': {response.StatusCode}");
                return response;
            }
        }

        /// <summary>
        /// Asks the printer for its URIs and returns the one matching the request's URI, else the
        /// first secure one, else the first listed; the request's URI when the printer lists none.
        /// </summary>
        public async Task<Uri> GetPrinterConnectionUriAsync(Request request, CancellationToken cancellationToken = default)
        {
            var attributes = (await GetPrinterAttributesAsync(new GetPrinterAttributesRequest
            {
                Version = request.Version,
                PrinterUri = request.PrinterUri,
                RequestingUsername = request.RequestingUsername,
                AuthenticationProvider = request.AuthenticationProvider
            }, cancellationToken, "printer-uri-supported").ConfigureAwait(false)).Attributes;

            var supported = attributes.Where(a => a.Name == "printer-uri-supported").SelectMany(a => a.Values).Select(v => new Uri(v.ToString())).ToList();
            return supported.FirstOrDefault(u => u == request.PrinterUri.Value)
                   ?? supported.FirstOrDefault(u => u.Scheme == "ipps")
                   ?? supported.FirstOrDefault()
                   ?? request.PrinterUri.Value;
        }

        public async Task<GetPrinterAttributesResponse> GetPrinterAttributesAsync(GetPrinterAttributesRequest request, CancellationToken cancellationToken = default,
            params string[] requestedAttributes)
        {
            var message = CreateMessage(IppOperation.GetPrinterAttributes, request);
            if (requestedAttributes?.Length > 0)
            {
                message.Attributes.Insert(OperationAttributeCount(message), new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Keyword,
                    "requested-attributes", requestedAttributes.Distinct().Select(a => (IppAttributeValue)new Keyword(a))));
            }

            var response = await SendAsync(request, message, cancellationToken).ConfigureAwait(false);
            var printerAttributes = new IppAttributeCollection();
            printerAttributes.Add(response.Attributes.Where(a => a.GroupTag == IppAttributeTag.Printer));
            return new GetPrinterAttributesResponse { Attributes = printerAttributes };
        }

        public Task<IppResponseMessage> ValidateJobAsync(ValidateJobRequest request, CancellationToken cancellationToken = default)
        {
            return SendAsync(request, CreateMessage(IppOperation.ValidateJob, request), cancellationToken);
        }

        public Task<JobResponse> CreateJobAsync(CreateJobRequest request, CancellationToken cancellationToken = default)
        {
            return SendJobOperationAsync(request, CreateMessage(IppOperation.CreateJob, request), null, cancellationToken);
        }

        public async Task<JobResponse> PrintJobAsync(PrintJobRequest request, CancellationToken cancellationToken = default)
        {
            var document = request.DocumentStream == null ? null : await request.DocumentStream(request).ConfigureAwait(false);
            return await SendJobOperationAsync(request, CreateMessage(IppOperation.PrintJob, request), document, cancellationToken).ConfigureAwait(false);
        }

        public async Task<JobResponse> SendDocumentAsync(SendDocumentRequest request, CancellationToken cancellationToken = default)
        {
            var message = CreateMessage(IppOperation.SendDocument, request);
            message.Attributes.Insert(OperationAttributeCount(message), new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Boolean, "last-document", new Attribute.Value.Boolean(true)));
            var document = request.DocumentStream == null ? null : await request.DocumentStream(request).ConfigureAwait(false);
            return await SendJobOperationAsync(request, message, document, cancellationToken).ConfigureAwait(false);
        }

        public Task<IppResponseMessage> CancelJobAsync(CancelJobRequest request, CancellationToken cancellationToken = default)
        {
            return SendAsync(request, CreateMessage(IppOperation.CancelJob, request), cancellationToken);
        }

        /// <summary>
        /// Polls Get-Job-Attributes every RetryInterval until the job ends (Cancelled or later),
        /// stop() returns true, or RetryPeriod has passed; returns the last state seen.
        /// </summary>
        public async Task<JobResponse> MonitorJobAsync(MonitorJobStatusRequest request, Func<bool> stop, CancellationToken cancellationToken = default)
        {
            var deadline = DateTime.UtcNow + request.RequestRetryPolicy.RetryPeriod;
            var interval = request.RequestRetryPolicy.RetryInterval;
            while (true)
            {
                var message = CreateMessage(IppOperation.GetJobAttributes, request);
                message.Attributes.Insert(OperationAttributeCount(message), new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Keyword, "requested-attributes",
                    new Keyword("job-id"), new Keyword("job-state"), new Keyword("job-state-message"), new Keyword("job-state-reasons")));
                var response = await PostAsync(request.PrinterUri.Value, message, request.AuthenticationProvider, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new IppResponseException(response);

                var status = ToJobResponse(response);
                status.JobId = request.JobId?.Value ?? status.JobId;
                if (status.JobState >= IppJobState.Cancelled || (stop?.Invoke() ?? false) || interval <= TimeSpan.Zero || DateTime.UtcNow + interval > deadline)
                    return status;

                await Task.Delay(interval, cancellationToken).ConfigureAwait(false);
            }
        }

        private async Task<JobResponse> SendJobOperationAsync(Request request, IppRequestMessage message, Stream document, CancellationToken cancellationToken)
        {
            using (document)
            {
                message.Document = document;
                return ToJobResponse(await SendAsync(request, message, cancellationToken).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Sends once, and again every RetryInterval within RetryPeriod while the printer is busy or
        /// unreachable. An error status throws IppResponseException.
        /// </summary>
        private async Task<IppResponseMessage> SendAsync(Request request, IppRequestMessage message, CancellationToken cancellationToken)
        {
            var deadline = DateTime.UtcNow + request.RequestRetryPolicy.RetryPeriod;
            var interval = request.RequestRetryPolicy.RetryInterval;
            while (true)
            {
                try
                {
                    var response = await PostAsync(request.PrinterUri.Value, message, request.AuthenticationProvider, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw new IppResponseException(response);
                    return response;
                }
                catch (IppException e) when (IsTransient(e.StatusCode) && interval > TimeSpan.Zero && DateTime.UtcNow + interval < deadline
                                             && (message.Document == null || message.Document.CanSeek))
                {
                    _logger.LogWarning($"{message.OperationId} to '{request.PrinterUri}' failed ({e.Message}), retrying in {interval}");
                    await Task.Delay(interval, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        private static bool IsTransient(IppStatusCode statusCode) =>
            statusCode is IppStatusCode.ServerErrorBusy or IppStatusCode.ServerErrorServiceUnavailable or IppStatusCode.ServerErrorTemporaryError;

        /// <summary>
        /// attributes-charset and -natural-language first, then printer-uri, job-id and
        /// requesting-user-name, then the request's own attributes (operation group first).
        /// </summary>
        private IppRequestMessage CreateMessage(IppOperation operation, Request request)
        {
            var attributes = new IppAttributeCollection
            {
                new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Charset, "attributes-charset", "utf-8"),
                new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.NaturalLanguage, "attributes-natural-language", "en"),
                new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Uri, "printer-uri", request.PrinterUri?.Value.ToString())
            };
            if (request is JobRequest { JobId: not null } jobRequest)
                attributes.Add(new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Integer, "job-id", jobRequest.JobId.Value));
            if (request.RequestingUsername != null)
                attributes.Add(new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.NameWithoutLanguage, "requesting-user-name", request.RequestingUsername.Value));

            var own = request.AttributeCollection ?? new IppAttributeCollection();
            attributes.Add(own.Where(a => a.GroupTag == IppAttributeTag.Operation));
            attributes.Add(own.Where(a => a.GroupTag != IppAttributeTag.Operation));

            return new IppRequestMessage
            {
                Version = request.Version ?? Constants.IppDefaultVersion,
                OperationId = operation,
                RequestId = Interlocked.Increment(ref _requestId),
                Attributes = attributes
            };
        }

        private static int OperationAttributeCount(IppRequestMessage message) =>
            message.Attributes.TakeWhile(a => a.GroupTag == IppAttributeTag.Operation).Count();

        private static JobResponse ToJobResponse(IppResponseMessage response)
        {
            var job = response.Attributes.Where(a => a.GroupTag == IppAttributeTag.Job).ToList();
            var state = job.FirstOrDefault(a => a.Name == "job-state")?.Values.OfType<Integer>().FirstOrDefault()?.Value;
            var message = job.FirstOrDefault(a => a.Name == "job-state-message")?.Values.FirstOrDefault()?.ToString()
                          ?? string.Join(",", job.Where(a => a.Name == "job-state-reasons").SelectMany(a => a.Values));
            return new JobResponse
            {
                JobId = job.FirstOrDefault(a => a.Name == "job-id")?.Values.OfType<Integer>().FirstOrDefault()?.Value ?? 0,
                JobState = (IppJobState)(state ?? (int)IppJobState.Pending),
                Message = message
            };
        }

        private static Uri ToHttpUri(Uri uri)
        {
            if (uri.Scheme != "ipp" && uri.Scheme != "ipps")
                return uri;

            var builder = new UriBuilder(uri) { Scheme = uri.Scheme == "ipps" ? "https" : "http" };
            if (uri.IsDefaultPort || uri.Port <= 0)
                builder.Port = 631;
            return builder.Uri;
        }
    }
}
