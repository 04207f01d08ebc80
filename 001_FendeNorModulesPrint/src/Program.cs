/*
 * Sends one converted print job either to a local output agent or to an IPP printer, and reports
 * the outcome as the process exit code. Main parses the options, and Run builds the service
 * container and the static logger and cancellation state. RunJobAsync then reads the XML print
 * ticket into IPP job attributes, first converting an XPS file to URF when the printer's output
 * format is image/urf. If the printer's output device starts with the default output agent name,
 * the job goes through the beacon integration, with policy applied only when a registry flag
 * allows it. Otherwise policy is applied and the job is released through the print queue to the
 * resolved IPP URI. The static fields are set in Run, so RunJobAsync and ConvertXpsFile depend on
 * Run having started.
 */
using Beacon.Contracts;
using CommandLine;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Evritro.CoreLibrary;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Value;
using Polly;
using FendeNor.Library.Authentication;
using FendeNor.Library.Authentication.Interfaces;
using FendeNor.Library.Authentication.Services;
using FendeNor.Library.Helpers.Extensions;
using FendeNor.Library.Helpers.Models;
using FendeNor.Library.Helpers.PrintTicket;
using FendeNor.Library.Ipp;
using FendeNor.Library.Ipp.Models;
using FendeNor.Library.Ipp.Services;
using FendeNor.Modules.Print.Blueprint;
using FendeNor.Modules.Print.Rasterizer;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Evritro.Printing.Ipp.Attribute.ValueTag;
using System.Diagnostics;
using Evritro.Printing.Ipp;
using System.Xml;
using Microsoft.Extensions.Options;
using Serilog;
using System.Reflection;
using Microsoft.Win32;
using FendeNor.Modules.Print.Beacon;
using System.Text;
using Task = System.Threading.Tasks.Task;

namespace FendeNor.Modules.Print
{
    class Program
    {
        /// <summary>
        /// Options bound by CommandLineParser; every option is required, so a missing one makes
        /// parsing fail and Main return -1.
        /// </summary>
        public class Options
        {
            [Option('u', "user", Required = true, HelpText = "UPN for person who is printing")]
            public string User { get; set; }
            [Option('d', "document", Required = true, HelpText = "print document name")]
            public string DocumentName { get; set; }
            [Option('f', "file", Required = true, HelpText = "file location of converted pdf")]
            public string JobFile { get; set; }
            [Option('j', "jobid", Required = true, HelpText = "id of print job")]
            public string JobId { get; set; }
            [Option('t', "ticket", Required = true, HelpText = "print job ticket as xml string")]
            public string JobTicket { get; set; }
            [Option('p', "printer", Required = true, HelpText = "printer name")]
            public string PrinterName { get; set; }

        }

        /// <summary>
        /// The values double as exit codes through the (int) cast in Run: Ok is 0 and Cancel is 1.
        /// </summary>
        public enum JobStatus
        {
            Ok,
            Cancel
        }
        /// <summary>
        /// Shared static state set in Run and read by RunJobAsync and the XPS helpers.
        /// </summary>
        private static ServiceProvider _serviceProvider;
        private static ILogger<Program> _logger;
        /// <summary>
        /// The token is cancelled by Ctrl+C and is passed to the printer attribute query and the
        /// local print job, so both can stop early.
        /// </summary>
        private static CancellationTokenSource _cancellationTokenSource;
        private static CancellationToken _cancellationToken;
        private static Options _options;

        private static void Cancel()
        {
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Exit code 0 when the job is done (Ok), 1 when it is cancelled, -1 when the options do
        /// not parse or the job fails.
        /// </summary>
        static int Main(string[] args)
        {
            // MapResult calls Run with the parsed options and returns its exit code; any parse
            // error maps to -1.
            return Parser.Default.ParseArguments<Options>(args).MapResult(Run, _ => -1);
        }

        private static int Run(Options options)
        {
            _options = options;
            // The container must be built first, because the logger and every integration service
            // used later are resolved from it.
            var services = new ServiceCollection();
            ConfigureServices(services);
            _serviceProvider = services.BuildServiceProvider();
            _logger = _serviceProvider.GetRequiredService<ILogger<Program>>();
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;
            Console.CancelKeyPress += (_, e) =>
            {
                // Setting e.Cancel keeps the process alive after Ctrl+C, so the token is cancelled
                // and the job can unwind and return an exit code instead of the process being
                // killed.
                e.Cancel = true;
                Cancel();
            };

            try
            {
                // The user this process runs as, in the user\DOMAIN form PolicyIntegration splits (user first).
                var desktopUser = $"{Environment.UserName}\\{Environment.UserDomainName}";
                // Main is synchronous, so the job is awaited with GetResult, which rethrows the
                // original exception rather than an AggregateException; the catch below therefore
                // logs the real failure.
                var status = RunJobAsync(desktopUser, _options.User, _options.DocumentName, _options.JobFile,
                    _options.JobTicket, _options.JobId, _options.PrinterName).GetAwaiter().GetResult();
                _logger.LogInformation($"Job {_options.JobId} finished with {status}");
                // Example: a job cancelled by policy on the IPP path returns Cancel, giving exit
                // code 1.
                return (int)status;
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Job {_options.JobId} failed");
                return -1;
            }
            finally
            {
                // Runs on success and failure alike, so buffered log events are flushed before the
                // exit code is returned.
                _serviceProvider.Dispose();
                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// Returns Ok when the job was handed off, or when policy cancelled it on the agent path.
        /// Returns Cancel when policy or authentication cancelled it on the IPP path, and throws on
        /// any other failure.
        /// </summary>
        static async Task<JobStatus> RunJobAsync(string desktopUser, string user, string documentName,
            string jobFile, string jobTicket, string jobId, string printerName)
        {
            // A printer with no configured output device falls back to the default output agent,
            // which sends the job down the agent branch below.
            var outputDevice = DeviceHelper.GetOutputDevice(printerName) ?? Library.Helpers.Models.Product.DefaultOutputAgent;
            // PDF is assumed unless the XPS handling below sets jobPdl to URF or XPS.
            var jobPdl = "PDF";
            // The ticket string is handed to the parser as UTF-8 bytes.
            var ippPrintTicket = new IppPrintTicket(Encoding.UTF8.GetBytes(jobTicket), _logger);

            if (jobFile.EndsWith(".xps", StringComparison.OrdinalIgnoreCase))
            {
                // Conversion may replace jobFile with a new URF file, so every later step uses the
                // converted file and its format.
                jobFile = ConvertXpsFile(printerName, jobFile, ippPrintTicket, ref jobPdl);
            }
            var beacon = _serviceProvider.GetService<PrintScoutIntegration>();
            var fieldGuard = _serviceProvider.GetService<PolicyIntegration>();
            // Attributes are built after conversion so they carry the final jobPdl.
            var jobAttributes = Attributes.GetJobAttributes(ippPrintTicket, documentName, jobPdl);

            _logger.LogDebug("IPP Attributes decoded from print ticket");
            foreach (var attribute in jobAttributes)
                _logger.LogDebug(attribute.ToString("  "));

            // StartsWith rather than equality, so any device name that begins with the agent name
            // takes this branch.
            if (outputDevice.StartsWith(Library.Helpers.Models.Product.DefaultOutputAgent))
            {
                var isPolicyEnabled = GetIsPolicyEnabled();
                _logger?.LogInformation($"Output to {Library.Helpers.Models.Product.DefaultOutputAgent}, printer:{printerName}, isPolicyEnabled:{isPolicyEnabled}");

                // Here the job owner is the user option; the IPP branch below prefers the
                // printer's identity token.
                var jobMetaData = beacon.BuildJobMetaData(jobId, jobFile, jobPdl, user, documentName, printerName,
                    ippPrintTicket.CloneCommonFeatures(), ippPrintTicket.Finishing);

                if (isPolicyEnabled)
                {
                    var overridePolicyResults = fieldGuard.ApplyPolicyToJob(desktopUser, jobMetaData, documentName,
                        jobFile, jobId, printerName, null);

                    // A policy cancel on this path still returns Ok, giving exit code 0, and
                    // prints the no-notification marker, whereas the IPP path returns Cancel.
                    if (overridePolicyResults.Cancelled)
                    { 
                        _logger.LogInformation($"Cancelling secure job {jobId} due to policy");
                        Console.WriteLine("--no-notification");
                        return JobStatus.Ok;
                    }

                    // Only a non-empty rule list records the policy name; a null RuleViolations or
                    // Rule leaves it unset.
                    if (overridePolicyResults.RuleViolations?.Rule?.Count > 0)
                    {
                        jobMetaData.PoliciesViolated = overridePolicyResults.PolicyName;
                    }
                }

                await beacon.SendJobAsync(jobMetaData, user, documentName, jobFile, jobAttributes, jobId);

                // The same marker goes to standard output whenever this branch ends normally.
                Console.WriteLine("--no-notification");
                return JobStatus.Ok;
            }
            
            var keyStorage = _serviceProvider.GetService<IKeyStorage>();
            var printerQueue = _serviceProvider.GetService<PrintQueue>();

            // outputDevice must be an absolute URI here; otherwise the Uri constructor throws,
            // which Run reports as -1.
            var uri = new Uri(outputDevice);
            // When this custom ticket attribute is present, the target becomes the URL carried in
            // a second custom attribute.
            var directPrintAttribute = ippPrintTicket.CustomAttributes.FirstOrDefault(p => p.Name == "smi14524-direct-print");

            if (directPrintAttribute != null)
            {
                var printerUrlAttribute = ippPrintTicket.CustomAttributes.FirstOrDefault(p => p.Name == "smi14524-printer-url");
                if (printerUrlAttribute == null)
                {
                    throw new Exception("Direct Print attribute not found");
                }
                // Only the first value is used; XmlConvert.DecodeName turns _xHHHH_ escape
                // sequences back into characters before the URL is parsed.
                var directPrintUrl = XmlConvert.DecodeName(printerUrlAttribute.Values[0].ToString()) 
                                     ?? throw new InvalidOperationException("Direct Print attribute value not set");
                _logger?.LogDebug($"Direct Print Url: {directPrintUrl}");

                uri = new Uri(directPrintUrl);
            }

            // Schemes beginning with ipp, such as ipp and ipps, pass through unchanged; any other
            // scheme, such as http, is rewritten by the ChangeScheme extension.
            var printerUri = uri.Scheme.StartsWith("ipp")
                ? uri.OriginalString
                : uri.OriginalString.ChangeScheme();

            // The new OutputDevice reuses the queue's proxy client, configuration, logger and HTTP
            // client, plus the key storage; the steps below read it back through
            // PrinterConnection.OutputDevice.
            printerQueue.Configure(localPrinter =>
            {
                localPrinter.OutputDevice = new OutputDevice(
                    printerName,
                    printerUri.ToString(),
                    printerQueue.IppProxyClient,
                    printerQueue.ServiceConfiguration,
                    printerQueue.Logger,
                    keyStorage,
                    printerQueue.HttpClient);
            });

            // ??= stores the device Uri as ConnectionUri only when no connection URI is set yet.
            var connectionUri = printerQueue.PrinterConnection.OutputDevice.ConnectionUri ??=
                printerQueue.PrinterConnection.OutputDevice.Uri;

            // Printer attributes are fetched only when the device has none yet, and Ctrl+C can
            // cancel the request through the shared token.
            if (printerQueue.PrinterConnection.OutputDevice.Attributes == null)
                printerQueue.PrinterConnection.OutputDevice.Attributes = await printerQueue.PrinterConnection.OutputDevice
                    .GetAttributesAsync(Library.Ipp.Services.OutputDevice.PrinterAttributes, _cancellationToken).ConfigureAwait(false);

            // When the printer gives no identity token, the user option becomes the job owner
            // below.
            var identityToken = printerQueue.PrinterConnection.OutputDevice.GetIdentityToken();
            _logger?.LogInformation($"IdentityToken = {identityToken}");

            var jobMetadata = beacon.BuildJobMetaData(jobId, jobFile, jobPdl, identityToken ?? user,
                documentName, printerName, ippPrintTicket.CloneCommonFeatures(), ippPrintTicket.Finishing);

            // On this path policy is applied whatever the registry flag holds, and it also
            // receives the IPP job attributes.
            var policyResult = fieldGuard.ApplyPolicyToJob(desktopUser, jobMetadata, documentName, jobFile, jobId, printerName, jobAttributes);
            if (policyResult.Cancelled)
            {
                _logger.LogInformation($"Cancelling job {jobId} due to policy");
                Console.WriteLine("--no-notification");
                return JobStatus.Cancel;
            }

             // After the awaited release, the outcome is read from LocalPrintJobQueue.Job rather
             // than from the object passed in here.
             await printerQueue.LocalPrintJobQueue.BeginPrintDocumentReleaseAsync(
                new LocalPrintJob()
                {
                    JobState = IppJobState.Pending,
                    PrinterConnection = printerQueue.PrinterConnection,
                    JobAttributes = jobAttributes,
                    DocumentLocation = jobFile,
                    RequestingUserName = user,
                    CancellationToken = _cancellationToken
                }).ConfigureAwait(false);

            // A job that stopped before Completed with exactly this state message counts as an
            // authentication cancel: it gives exit code 1 and prints no marker.
            if (printerQueue.LocalPrintJobQueue.Job.JobState < IppJobState.Completed
                && printerQueue.LocalPrintJobQueue.Job.OutputDeviceJobStateMessage == "Authentication Cancelled")
            {
                _logger.LogInformation($"Cancelling job {jobId} due to authentication");
                return JobStatus.Cancel;
            }

            // Any other state below Completed, including aborted or canceled states, is treated as
            // a send failure and surfaces as exit code -1 through Run.
            if (printerQueue.LocalPrintJobQueue.Job.JobState < IppJobState.Completed)
                throw new Exception("Job failed to to send");

            return JobStatus.Ok;
        }

        /// <summary>
        /// Uses the printer's configured output format to decide. For image/urf the XPS is
        /// rasterized to URF; for anything else the XPS file is kept as is. The chosen format is
        /// returned through the ref jobPdl.
        /// </summary>
        private static string ConvertXpsFile(string printerName, string jobFile, IppPrintTicket ippPrintTicket,
            ref string jobPdl)
        {
            var targetOutputFormat = DeviceHelper.GetOutputFormat(printerName);
            _logger?.LogDebug("xps job file detected. Target output format is '" + targetOutputFormat + "'");

            if (targetOutputFormat == "image/urf")
            {
                // Only the first keyword of the ticket's output color counts; with no such
                // attribute outputColor is null and the conversion runs in color.
                var outputColor = ippPrintTicket.OutputColor?.Values?.OfType<Keyword>()
                    ?.FirstOrDefault()?.Value;

                var forceMonochrome = outputColor == "monochrome";
                // A null result means the conversion threw or did not finish, so the job stops
                // with an exception instead of continuing.
                var urfFile = ConvertXpsToUrfNoThrow(jobFile, forceMonochrome);
                if (urfFile == null)
                    throw new Exception($"Failed to handle output format '{targetOutputFormat}'");

                // The XPS source is deleted only once a URF file exists, and the options are
                // updated so later reads of JobFile see the URF path.
                File.Delete(jobFile);
                if (_options != null)
                    _options.JobFile = urfFile;

                jobPdl = "URF";
                return urfFile;
            }

            jobPdl = "XPS";
            return jobFile;
        }

        /// <summary>
        /// Reads appSettings.json from the executable's folder, sets the static Serilog logger, and
        /// registers the services that RunJobAsync resolves.
        /// </summary>
        private static void ConfigureServices(IServiceCollection services)
        {
            IConfigurationRoot configurationRoot = new ConfigurationBuilder()
                .SetBasePath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location))
                .AddJsonFile("appSettings.json")
                .Build();
            // Logs go under the common application data folder in a Manufacturer\Name\Logs path.
            // The file name gets a date for daily rolling, each file is capped at 1 GiB
            // (1024*1024*1024 bytes), and 31 files are kept.
            var logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Product.Manufacturer, Product.Name, "Logs");
            var logFile = Path.Combine(logDir, "log-.txt");
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(configurationRoot)
                .Enrich.FromLogContext()
                .WriteTo.Debug(Serilog.Events.LogEventLevel.Verbose,
                    outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File(logFile,
                    Serilog.Events.LogEventLevel.Verbose,
                    "===> {Timestamp:HH:mm:ss} [{Level}] {Message}{NewLine}{Exception}",
                         fileSizeLimitBytes: 1024 * 1024 * 1024,
                         rollingInterval: Serilog.RollingInterval.Day,
                         retainedFileCountLimit: 31)
                .CreateLogger();

            // dispose: true gives the logging provider ownership of Log.Logger, so disposing the
            // service provider in Run also disposes it.
            services.AddLogging(loggingBuilder => loggingBuilder.AddSerilog(dispose: true));
            services.AddOptions<Settings>();
            services.AddSingleton<IKeyStorage, KeyStorage>();
            services.AddSingleton<PrintJob>();
            // Transient HTTP failures on the queue's client (network errors, 5xx and 408) are
            // retried three times, after 1, 2 and 3 seconds. A request can therefore make up to
            // four attempts with 6 seconds of waiting in between.
            services.AddHttpClient<PrintQueue>()
                .AddTransientHttpErrorPolicy(builder =>
                    builder.WaitAndRetryAsync(new[]
                    {
                        TimeSpan.FromSeconds(1),
                        TimeSpan.FromSeconds(2),
                        TimeSpan.FromSeconds(3)
                    }));
            // The IPP proxy client uses the same three-step retry schedule.
            services.AddHttpClient<IppProxyClient>()
                .AddTransientHttpErrorPolicy(builder => builder.WaitAndRetryAsync(new[]
                {
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(2),
                    TimeSpan.FromSeconds(3)
                }));
            // This typed client is registered with no retry policy.
            services.AddHttpClient<IFendeNorServiceClient, FendeNorServiceClient>();
            services.AddSingleton<PrintScoutIntegration>();
            services.AddSingleton<PolicyIntegration>();
        }

        /// <summary>
        /// Reads the Enabled value from the 64-bit HKLM view whatever the process bitness. A
        /// missing key, a missing value or a non-DWORD value counts as disabled, and only a
        /// positive DWORD enables policy.
        /// </summary>
        static bool GetIsPolicyEnabled()
        {
            using var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var agent = localKey.OpenSubKey("SOFTWARE\\ElteLix\\PrintAgent\\Policy", false);

            return (agent?.GetValue("Enabled", 0) as int? ?? 0) > 0;
        }

        /// <summary>
        /// Runs the conversion on its own background thread and returns the URF path. Returns null
        /// when the conversion throws or has not set a path by the time the wait ends; exceptions
        /// are logged, never rethrown.
        /// </summary>
        static string ConvertXpsToUrfNoThrow(string jobFile, bool forceMonochrome)
        {
            string urfFile = null;

            var thread = new Thread(() =>
            {
                try {
                    _logger?.LogDebug($"Converting xps job file to urf, forceMonochrome:{forceMonochrome}");
                    var sw = Stopwatch.StartNew();
                    urfFile = XpsToUrf.Convert(jobFile, forceMonochrome);
                    _logger?.LogDebug($"xps to urf conversion finished in {sw.ElapsedMilliseconds} ms");
                } catch (Exception x) {
                    _logger?.LogError(x, "xps to urf conversion failed.");
                }
            });
            // Apartment state must be set before Start, and IsBackground lets the process exit
            // even while a conversion is still running.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // Join waits at most one hour; on timeout the thread is left running, and whatever
            // urfFile holds at that moment is returned.
            if (!thread.Join(TimeSpan.FromHours(1)))
            {
                if (urfFile == null)
                {
                    _logger?.LogError($"xps to urf conversion timed out in one hour.");
                }
            }
            return urfFile;
        }


    }
}
