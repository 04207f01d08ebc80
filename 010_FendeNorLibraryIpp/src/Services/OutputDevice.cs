/*
 * Wraps one remote IPP printer. It holds the configured Uri, a ConnectionUri obtained through
 * GetConnectionUriAsync and an Attributes collection, and turns local print jobs into validate,
 * print, create, send-document, cancel and monitor requests on the injected IppClient.
 * ConnectionUri and Attributes must be set before the job methods run, because the IPP version,
 * the authentication provider and the attribute filters are all derived from them and cached on
 * first use. Job operations apply retry timing from the injected Settings. In the job methods, a
 * caught IppException is logged, written into the LocalPrintJob's output-device state, or both,
 * rather than rethrown.
 */
using Evritro.CoreLibrary;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.ActionMessages;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Extensions;
using Evritro.Printing.Ipp.Extensions;
using Evritro.Printing.Ipp.Standard.Operation;
using Evritro.Printing.Ipp.Standard.PrinterDescription;
using FendeNor.Library.Authentication.Interfaces;
using FendeNor.Library.Authentication.Services;
using FendeNor.Library.Helpers.Enums;
using Microsoft.Extensions.Logging;
using FendeNor.Library.Helpers.Extensions;
using FendeNor.Library.Helpers.Models;
using FendeNor.Library.Ipp.Extensions;
using FendeNor.Library.Ipp.Models;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Evritro.Printing.Ipp.Authentication;
using Evritro.Printing.Ipp.Standard.PrinterStatus;

namespace FendeNor.Library.Ipp.Services
{
    public class OutputDevice
    {
        public static readonly string[] PrinterAttributes =
        [
            "printer-name",
            "printer-location",
            "printer-make-and-model",
            "printer-dns-sd-name",
            "printer-uuid",
            "printer-state",
            "printer-icons",
            "operations-supported",
            "ipp-versions-supported",
            "identify-actions-supported",
            "job-creation-attributes-supported",
            "document-creation-attributes-supported",
            "printer-uri-supported",
            "uri-security-supported",
            "uri-authentication-supported",
            "printer-uri-supported"
        ];

        public static readonly string[] RequiredAttributes =
        [
            "ipp-versions-supported",
            "copies-supported",
            "document-format-supported",
            "job-creation-attributes-supported",
            "jpeg-k-octets-supported",
            "media-bottom-margin-supported",
            "media-col-database",
            "media-col-default",
            "media-col-ready",
            "media-col-supported",
            "media-default",
            "media-left-margin-supported",
            "media-ready",
            "media-right-margin-supported",
            "media-size-supported",
            "media-source-supported",
            "media-supported",
            "media-top-margin-supported",
            "media-type-supported",
            "pdf-k-octets-supported",
            "print-color-mode-default",
            "print-color-mode-supported",
            "print-quality-default",
            "print-quality-supported",
            "printer-resolution-default",
            "printer-resolution-supported",
            "printer-state",
            "printer-state-message",
            "printer-state-reasons",
            "pwg-raster-document-resolution-supported",
            "pwg-raster-document-sheet-back",
            "pwg-raster-document-type-supported",
            "sides-default",
            "sides-supported",
            "urf-supported"
        ];

        private readonly IppClient _ippClient;
        private readonly ILogger _logger;
        private readonly IOptions<Settings> _serviceConfiguration;
        /// <summary>
        /// Backing field for ConnectionUri; assign through the property so that Uuid stays in step.
        /// </summary>
        private Uri _connectionUri;
        /// <summary>
        /// This field and the three fields for URI authentication, printer URIs and the auth
        /// provider are lazy caches. Once filled they are never refreshed, so replacing Attributes
        /// after first use keeps the old values.
        /// </summary>
        private VersionsSupported _versionSupported;
        private readonly IKeyStorage _keyStorage;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Device URL looked up by Name, with ipp-family schemes rewritten by ChangeScheme; it is
        /// handed to the token and basic credential clients.
        /// </summary>
        private string _deviceUrl;
        private UriAuthenticationSupported _uriAuthenticationSupported;
        private PrinterUriSupported _printerUriSupported;
        private IAuthenticationProvider _authProvider;

        /// <summary>
        /// Name and Uri are assigned before the null checks, so a null or malformed uri string
        /// throws from the Uri constructor first. Parsing the looked-up device URL also throws if
        /// DeviceHelper yields no valid URL.
        /// </summary>
        public OutputDevice(string name, string uri, IppClient ippClient, IOptions<Settings> serviceConfiguration, ILogger logger, IKeyStorage keyStorage, HttpClient httpClient)
        {
            Name = name;
            Uri = new Uri(uri);

            _ippClient = ippClient ?? throw new ArgumentNullException(nameof(ippClient));
            _serviceConfiguration = serviceConfiguration ?? throw new ArgumentNullException(nameof(serviceConfiguration));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _keyStorage = keyStorage ?? throw new ArgumentNullException(nameof(keyStorage));
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));

            var deviceUrl = DeviceHelper.GetOutputDevice(Name);
            var deviceUri = new Uri(deviceUrl);

            _deviceUrl = deviceUri.Scheme.StartsWith("ipp") ? deviceUrl.ChangeScheme() : deviceUrl;
        }

        public string Name { get; }
        public Uri Uri { get; }
        public Uri ConnectionUri
        {
            get => _connectionUri;
            set
            {
                _connectionUri = value;
                // The UUID is computed from the configured Uri, not from the new ConnectionUri,
                // using the URL namespace and 3 as arguments. ConnectionUri only decides whether
                // Uuid is null, so setting it to null clears Uuid too.
                Uuid = _connectionUri == null ? null : $"urn:uuid:{System.Uuid.Create(System.Uuid.UrlNamespace, Uri.ToString(), 3)}";
            }
        }
        public string Uuid { get; private set; }
        public IppAttributeCollection Attributes { get; set; }

        /// <summary>
        /// Takes the last entry of ipp-versions-supported, so a list of 1.1 then 2.0 gives 2.0. It
        /// falls back to Constants.IppDefaultVersion when the list is missing or empty.
        /// </summary>
        private Version Version => (_versionSupported ?? (_versionSupported = Attributes.GetVersionsSupported()))?.LastOrDefault() ?? Constants.IppDefaultVersion;
        private Settings ServiceConfiguration => _serviceConfiguration.Value;
        private UriAuthenticationSupported UriAuthenticationSupported => _uriAuthenticationSupported ?? (_uriAuthenticationSupported = Attributes.GetUriAuthenticationSupported());
        private PrinterUriSupported PrinterUriSupported => _printerUriSupported ?? (_printerUriSupported = Attributes.GetPrinterUriSupported());

        /// <summary>
        /// Finds the position of ConnectionUri within printer-uri-supported, reads the
        /// uri-authentication-supported entry at that same position and maps its name onto
        /// AuthenticationType. For example, a connection URI listed second uses the second
        /// authentication entry. Both Attributes and ConnectionUri must be set first.
        /// </summary>
        private AuthenticationType AuthenticationType => EnumHelper<AuthenticationType>.GetValueFromName(UriAuthenticationSupported.GetUriAuthentication(PrinterUriSupported.GetUriIndex(ConnectionUri)));
        /// <summary>
        /// Built on first access and reused for every later request to this device.
        /// </summary>
        public IAuthenticationProvider AuthProvider => _authProvider ?? (_authProvider = GetAuthenticationProvider());

        /// <summary>
        /// Before a connection URI is known, this prints the configured Uri followed by
        /// [Missing-UUID].
        /// </summary>
        public override string ToString()
        {
            return $"{ConnectionUri ?? Uri} [{Uuid ?? "Missing-UUID"}]";
        }

        /// <summary>
        /// Any authentication type other than token or basic falls back to the default provider,
        /// which sends no credentials.
        /// </summary>
        private IAuthenticationProvider GetAuthenticationProvider()
        {
            _logger.LogDebug($"URI Supported {PrinterUriSupported}");
            _logger.LogDebug($"Connection URI {ConnectionUri}");

            // Token and Basic each wrap a credential client, built for _deviceUrl, in an
            // AuthorizationProvider.
            return AuthenticationType switch
            {
                AuthenticationType.Token =>
                    new AuthorizationProvider(new TokenClient(_httpClient, _serviceConfiguration, _keyStorage, _logger,
                        _deviceUrl)),
                AuthenticationType.Basic =>
                    new AuthorizationProvider(new BasicClient(_serviceConfiguration, _keyStorage, _logger, _deviceUrl)),
                _ => new DefaultAuthenticationProvider()
            };
        }

        /// <summary>
        /// Builds a new provider on every call instead of reusing AuthProvider. It returns null for
        /// any authentication type other than Token and Basic.
        /// </summary>
        public string GetIdentityToken()
        {
            return AuthenticationType switch
            {
                AuthenticationType.Token => new AuthorizationProvider(new TokenClient(_httpClient, _serviceConfiguration, _keyStorage,
                    _logger, _deviceUrl)).GetIdentityToken(),
                AuthenticationType.Basic => new AuthorizationProvider(new BasicClient(_serviceConfiguration, _keyStorage, _logger,
                    _deviceUrl)).GetIdentityToken(),
                _ => null
            };
        }

        /// <summary>
        /// Addresses the printer by the configured Uri rather than ConnectionUri, so it works while
        /// ConnectionUri is still null.
        /// </summary>
        public Task<Uri> GetConnectionUriAsync()
        {
            return _ippClient.GetPrinterConnectionUriAsync(new Request { PrinterUri = (PrinterUri)Uri });
        }

        /// <summary>
        /// Returns null without sending anything while ConnectionUri is null.
        /// </summary>
        public Task<IppAttributeCollection> GetAttributesAsync(string[] requestedAttributes, CancellationToken cancellationToken)
        {
            return GetAttributesAsync(ConnectionUri, requestedAttributes, cancellationToken);
        }

        /// <summary>
        /// Changes the request in place and returns the same instance, so the call can wrap a
        /// request argument inline.
        /// </summary>
        private T SetOperationRetry<T>(T request)
            where T : Request
        {
            request.WithOperationRetry(ServiceConfiguration.IppProxy.OperationRetry.Period, ServiceConfiguration.IppProxy.OperationRetry.Interval);
            return request;
        }
        
        /// <summary>
        /// Only IppException is caught and turned into a logged null. Cancellation and other
        /// exceptions reach the caller.
        /// </summary>
        private async Task<IppAttributeCollection> GetAttributesAsync(Uri uri, string[] requestedAttributes, CancellationToken cancellationToken)
        {
            if (uri == null)
            {
                return null;
            }

            try
            {
                return (await _ippClient
                    .GetPrinterAttributesAsync(SetOperationRetry(new GetPrinterAttributesRequest { PrinterUri = (PrinterUri)uri }),
                        cancellationToken, requestedAttributes).ConfigureAwait(false)).Attributes;
            }
            catch (IppException e)
            {
                _logger.LogError(e, $"Unable to get attributes for Output device '{uri}'; [{e.StatusCode}] '{e.Message}'");
                return null;
            }
        }

        public async Task<bool> ValidateJobAsync(LocalPrintJob localPrintJob, IppAttributeCollection jobAttributes, CancellationToken cancellationToken)
        {
            // Limits the caller's job attributes to the names the printer lists in
            // job-creation-attributes-supported. When the printer reports no such list, an empty
            // list is passed as the filter.
            var validJobAttrs = Attributes.GetJobCreationAttributesSupported() ?? (JobCreationAttributesSupported)new string[0];

            var request = new ValidateJobRequest
            {
                Version = Version,
                PrinterUri = (PrinterUri)ConnectionUri,
                RequestingUsername = (RequestingUserName)localPrintJob.RequestingUserName,
                AuthenticationProvider = AuthProvider,
                AttributeCollection = new IppAttributeCollection().CopyAttributesFrom(
                    jobAttributes,
                    (string[])validJobAttrs, action: (c, a) => c.Add(a)
                )
            };

            try
            {
                await _ippClient.ValidateJobAsync(SetOperationRetry(request), cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch (IppException ippEx)
            {
                // LogJobError receives the IPP response only when the exception is an
                // IppResponseException; otherwise it gets null.
                _logger.LogJobError(localPrintJob, (ippEx as IppResponseException)?.Response, "Unable to validate job attributes.");
                // The failure is recorded on the local job and reported as false instead of being
                // thrown.
                localPrintJob.OutputDeviceJobState = localPrintJob.GetErrorJobState();
                localPrintJob.OutputDeviceJobStateMessage = ippEx.Message;
            }

            return false;
        }

        public async Task<IppJobState> PrintJobAsync(LocalPrintJob localPrintJob, IppAttributeCollection jobAttributes, Func<PrintJobRequest, Task<System.IO.Stream>> documentStream, CancellationToken cancellationToken)
        {
            // Unlike ValidateJobAsync and CreateJobAsync, no supported-name filter is passed here.
            var request = new PrintJobRequest
            {
                Version = Version,
                PrinterUri = (PrinterUri)ConnectionUri,
                RequestingUsername = (RequestingUserName)localPrintJob.RequestingUserName,
                AuthenticationProvider = AuthProvider,
                AttributeCollection = new IppAttributeCollection().CopyAttributesFrom(
                    jobAttributes,
                    action: ((c, a) => c.Add(a))
                ),
                DocumentStream = documentStream
            };

            try
            {
                var response = await _ippClient.PrintJobAsync(SetOperationRetry(request), cancellationToken).ConfigureAwait(false);
                // The printer's job id is stored on the local job, because SendDocumentAsync,
                // CancelJobAsync and MonitorJobAsync address the remote job by it.
                localPrintJob.JobId = (int)response.JobId;
                return (IppJobState)response.JobState;
            }
            catch (IppException ippEx)
            {
                localPrintJob.OutputDeviceJobState = localPrintJob.GetErrorJobState();
                localPrintJob.OutputDeviceJobStateMessage = ippEx.Message;
            }

            // Reached only after a caught IppException, so this returns the error state just
            // assigned.
            return localPrintJob.OutputDeviceJobState;
        }

        public async Task<IppJobState> CreateJobAsync(LocalPrintJob localPrintJob, IppAttributeCollection jobAttributes, CancellationToken cancellationToken)
        {
            // Uses the same supported-name filter as ValidateJobAsync, with an empty list when
            // job-creation-attributes-supported is missing.
            var validJobAttrs = Attributes.GetJobCreationAttributesSupported() ?? (JobCreationAttributesSupported)new string[0];

            var request = new CreateJobRequest
            {
                Version = Version,
                PrinterUri = (PrinterUri)ConnectionUri,
                RequestingUsername = (RequestingUserName)localPrintJob.RequestingUserName,
                AuthenticationProvider = AuthProvider,
                AttributeCollection = new IppAttributeCollection().CopyAttributesFrom(
                    jobAttributes,
                    (string[])validJobAttrs,
                    new[] { "document-format" },
                    action: ((c, a) => c.Add(a))
                )
            };

            try
            {
                var response = await _ippClient.CreateJobAsync(SetOperationRetry(request), cancellationToken).ConfigureAwait(false);
                // SendDocumentAsync targets this stored id, so this call must succeed before
                // documents are sent.
                localPrintJob.JobId = (int)response.JobId;
                return (IppJobState)response.JobState;
            }
            catch (IppException ippEx)
            {
                localPrintJob.OutputDeviceJobState = localPrintJob.GetErrorJobState();
                localPrintJob.OutputDeviceJobStateMessage = ippEx.Message;
            }

            return localPrintJob.OutputDeviceJobState;
        }

        public async Task<IppJobState> SendDocumentAsync(LocalPrintJob localPrintJob, IppAttributeCollection jobAttributes, Func<SendDocumentRequest, Task<System.IO.Stream>> documentStream, CancellationToken cancellationToken)
        {
            // If the printer does not report document-creation-attributes-supported,
            // document-format is the only name allowed through.
            var validDocAttrs = Attributes.GetDocumentCreationAttributesSupported() ?? (DocumentCreationAttributesSupported)new[] { "document-format" };

            var request = new SendDocumentRequest
            {
                Version = Version,
                PrinterUri = (PrinterUri)ConnectionUri,
                RequestingUsername = (RequestingUserName)localPrintJob.RequestingUserName,
                JobId = (JobId)localPrintJob.JobId,
                DocumentStream = documentStream,
                AuthenticationProvider = AuthProvider,
                AttributeCollection = new IppAttributeCollection().CopyAttributesFrom(
                    jobAttributes,
                    (string[])validDocAttrs, action: (c, a) => c.Add(a)
                )
            };

            try
            {
                return (IppJobState)(await _ippClient.SendDocumentAsync(SetOperationRetry(request), cancellationToken).ConfigureAwait(false))
                    .JobState;
            }
            catch (IppException ippEx)
            {
                localPrintJob.OutputDeviceJobState = localPrintJob.GetErrorJobState();
                localPrintJob.OutputDeviceJobStateMessage = ippEx.Message;
            }

            return localPrintJob.OutputDeviceJobState;
        }

        public async Task CancelJobAsync(LocalPrintJob localPrintJob, CancellationToken cancellationToken)
        {
            // Only IppException is caught. A failed cancel is just logged and leaves the job's
            // output-device state and message untouched.
            try
            {
                var request = new CancelJobRequest
                {
                    Version = Version,
                    PrinterUri = (PrinterUri)ConnectionUri,
                    JobId = (JobId)localPrintJob.JobId,
                    AuthenticationProvider = AuthProvider,
                    RequestingUsername = (RequestingUserName)localPrintJob.RequestingUserName
                };

                await _ippClient.CancelJobAsync(SetOperationRetry(request), cancellationToken).ConfigureAwait(false);
                localPrintJob.OutputDeviceJobState = IppJobState.Cancelled;
                // A reason already on the job is kept; the generic message is written only when
                // none exists.
                localPrintJob.OutputDeviceJobStateMessage ??= "Cancel by system, reason not specified.";
            }
            catch (IppException ippEx)
            {
                _logger.LogJobError(localPrintJob, (ippEx as IppResponseException)?.Response, "Unable to cancel local job");
            }
        }

        public async Task<IppJobState> MonitorJobAsync(LocalPrintJob localPrintJob, CancellationToken cancellationToken)
        {
            // Uses the job-monitoring retry period and interval instead of SetOperationRetry, so
            // monitoring can run on different timing from the other operations.
            var request = new MonitorJobStatusRequest
            {
                Version = Version,
                PrinterUri = (PrinterUri)ConnectionUri,
                JobId = (JobId)localPrintJob.JobId,
                AuthenticationProvider = AuthProvider,
                RequestingUsername = (RequestingUserName)localPrintJob.RequestingUserName,
                RequestRetryPolicy =
                {
                    RetryPeriod = ServiceConfiguration.IppProxy.JobMonitoringRetry.Period,
                    RetryInterval = ServiceConfiguration.IppProxy.JobMonitoringRetry.Interval
                }
            };

            try
            {
                // Polling stops early once the local job reaches Cancelled or a later state.
                var response = await _ippClient.MonitorJobAsync(request, () => localPrintJob.JobState >= IppJobState.Cancelled, cancellationToken).ConfigureAwait(false);
                // The final remote state and message overwrite the local output-device fields.
                localPrintJob.OutputDeviceJobState = (IppJobState)response.JobState;
                localPrintJob.OutputDeviceJobStateMessage = response.Message;
                return localPrintJob.OutputDeviceJobState;
            }
            catch (Exception e)
            {
                // Every exception is caught here, including cancellation through the token.
                _logger.LogError(e, "Remote Job Monitoring failed");
            }

            // Any monitoring failure ends with the output-device state forced to Cancelled, so the
            // caller gets a terminal state instead of an exception.
            localPrintJob.OutputDeviceJobState = IppJobState.Cancelled;
            return localPrintJob.OutputDeviceJobState;
        }
    }
}
