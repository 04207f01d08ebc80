/*
 * Builds the Job metadata record for a spooled Windows print job, then sends it and the job's
 * raw-data request through an IFendeNorServiceClient. BuildJobMetaData reads settings from the
 * PrintTicket and asks the spooler for the page count through JOB_INFO_1. It also counts pages and
 * color pages of PDF job files, and ConsolidatePageCounts chooses which count to use. These
 * per-copy counts are multiplied by copies and turned into sheets for duplex jobs. SendJobAsync
 * takes the built Job, sets the customer id from the client, posts the metadata and then posts the
 * raw data with the IPP attributes packed as base64.
 */
using Beacon.Contracts;
using Microsoft.Extensions.Logging;
using Evritro.Mps.PdfAnalyser;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Value;
using Evritro.Printing.Ipp.Formatters.Protocol;
using Evritro.Printing.Ipp.Message;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Enum = Evritro.Printing.Ipp.Attribute.Value.Enum;

namespace FendeNor.Modules.Print.Beacon
{
    /// <summary>
    /// Turns a spooled Windows job into Job metadata and hands it, with the job's raw data, to the
    /// local fendenor service through the injected client.
    /// </summary>
    public class PrintScoutIntegration
    {
        private readonly IFendeNorServiceClient _fendeNorServiceClient;
        private readonly ILogger<PrintScoutIntegration> _logger;
        /// <summary>
        /// Maps PrintTicket media names to short paper-size labels; GetCommonPageSize turns any
        /// name not listed into "Custom".
        /// </summary>
        private static readonly IReadOnlyDictionary<PageMediaSizeName, string> KnownPageSizes = new Dictionary<PageMediaSizeName, string>
        {
            {PageMediaSizeName.ISOA3, "A3"},
            {PageMediaSizeName.ISOA4, "A4"},
            {PageMediaSizeName.ISOA5, "A5"},
            {PageMediaSizeName.ISOB2, "B2"},
            {PageMediaSizeName.ISOB3, "B3"},
            {PageMediaSizeName.ISOB4, "B4"},
            {PageMediaSizeName.NorthAmericaLetter, "Letter"},
            {PageMediaSizeName.NorthAmericaLegal, "Legal"},
            {PageMediaSizeName.NorthAmericaTabloid, "Tabloid"},
            {PageMediaSizeName.NorthAmericaStatement, "Statement"},
            {PageMediaSizeName.NorthAmericaExecutive, "Executive"},
            {PageMediaSizeName.JISB4, "JISB4"},
            {PageMediaSizeName.JISB5, "JISB5"}
        };

        public PrintScoutIntegration(IFendeNorServiceClient fendeNorServiceClient, ILogger<PrintScoutIntegration> logger)
        {
            _fendeNorServiceClient = fendeNorServiceClient ?? throw new ArgumentNullException(nameof(fendeNorServiceClient));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Replaces job.Customer, which BuildJobMetaData leaves as Guid.Empty, and reading the id
        /// may trigger the client's first pipe call. Metadata is awaited before raw data, so an
        /// exception from the first post means the second is never sent. Both posts use
        /// job.Identifier, not jobId, which is only used in log text.
        /// </summary>
        public async Task SendJobAsync(Job job, string user, string documentName, string pdfFile, IppAttributeCollection ippAttributes, string jobId)
        {
            _logger.LogInformation($"[{nameof(PrintScoutIntegration)}.{nameof(SendJobAsync)}] Sending Job " + jobId + "  to local FendeNorService.");
            job.Customer = _fendeNorServiceClient.FendeNorServiceCustomerId;
            await _fendeNorServiceClient.UpdateJobMetaDataAsync(job.Identifier, job);
            var updJobRawDataRequest = new UpdateJobRawDataRequest
            {
                Owner = user,
                DocumentName = documentName,
                RawDataFilename = pdfFile,
                IppAttributes = PackIppAttributes(ippAttributes)
            };
            await _fendeNorServiceClient.UpdateJobRawDataAsync(job.Identifier, updJobRawDataRequest);
            _logger.LogInformation($"[{nameof(PrintScoutIntegration)}.{nameof(SendJobAsync)}] Job {jobId} with guid {job.Identifier} sent to local FendeNorService.");
        }

        /// <summary>
        /// Wraps the attributes in an IPP 1.1 Validate-Job request with request id 1 so the
        /// formatter can write them in binary IPP encoding. The result is returned as base64. The
        /// async write is waited on synchronously.
        /// </summary>
        private string PackIppAttributes(IppAttributeCollection ippAttributes)
        {
            var request = new IppRequestMessage
            {
                Version = new Version("1.1"),
                OperationId = Evritro.Printing.Ipp.IppOperation.ValidateJob,
                RequestId = 1,
                Attributes = ippAttributes
            };

            using (var ms = new MemoryStream())
            {
                var formatter = new IppRequestMessageFormatter();
                formatter.WriteAsync(ms, request).GetAwaiter().GetResult();
                return Convert.ToBase64String(ms.ToArray());
            }
        }


        private static string GetCommonPageSize(PageMediaSizeName name)
        {
            // unknown page size is not a bug
            return KnownPageSizes.TryGetValue(name, out var value) ? value : "Custom";
        }

        public Job BuildJobMetaData(string jobId,
            string jobFile,
            string jobPdl,
            string userName,
            string documentName, 
            string printerName,
            PrintTicket ticket,
            IppAttribute ippFinishings)
        {
            // A new guid on every call; it becomes Identifier, which SendJobAsync uses for both
            // posts.
            var guid = Guid.NewGuid();
            // A ticket without a copy count is treated as 1 copy.
            var copies = ticket.CopyCount ?? 1;
            var isDuplex = ticket.Duplexing == Duplexing.TwoSidedShortEdge || ticket.Duplexing == Duplexing.TwoSidedLongEdge;
            // A ticket with no page media size passes the enum's default value through the same
            // lookup.
            var paperSize = GetCommonPageSize((ticket.PageMediaSize?.PageMediaSizeName).GetValueOrDefault() );
            var isBlackAndWhite = ticket.OutputColor == OutputColor.Monochrome || ticket.OutputColor == OutputColor.Grayscale;
            var printJobPages = GetPrintJobPages(printerName, jobId);

            var pdfPageCount = AnalysePdf(jobFile);

            var (pages, pagesColor) =  ConsolidatePageCounts(pdfPageCount, printJobPages, jobId, _logger);
            // Monochrome and grayscale tickets get 0 color pages whatever the analyser found, so
            // every page then counts as BW.
            pagesColor = isBlackAndWhite ? 0 : pagesColor;

            // Duplex sheets round up: 5 pages give (5+1)/2 = 3 sheets, and 4 pages give 2.
            var sheets = isDuplex? (pages + 1) / 2 : pages;
            // All totals are the per-copy counts times copies; for example, 3 pages with 2 color
            // and 2 copies give Pages 6, PagesColor 4 and PagesBW 2.
            var pagesByAll = pages * copies;
            var pagesColorByAll = pagesColor * copies;
            var sheetsByAll = sheets * copies;

            // Customer stays Guid.Empty until SendJobAsync fills it in; Orientation is 1 for
            // landscape and 0 for every other ticket orientation.
            var job = new Job
            {
                SchemaVersion = new Version("2.0"),
                SubmittedTime = DateTime.UtcNow,
                Customer = Guid.Empty,
                Identifier = guid,
                Source = JobSource.Windows,
                DocumentName = documentName,
                User = new User
                {
                    Name = userName,
                    Domain = Environment.UserDomainName
                },
                Application = new Application { Name = "<Unknown>" },
                Printer = new Printer
                {
                    Name = printerName,
                    Machine = new Machine { Name = Environment.MachineName },
                    DriverName = "Evritro IPP FendeNor Driver",
                    Destination = new Destination { Type = DestinationType.Ignore }
                },
                Contents = new Contents
                {
                    DataType = "RAW",
                    PDL = jobPdl,
                    Duplex = isDuplex,
                    NUp = ticket.PagesPerSheet ?? 1,
                    Orientation = (Orientation) ((ticket.PageOrientation == PageOrientation.Landscape) ? 1 : 0),
                    PaperSize = paperSize,
                    Source = Source.OperatingSystem,
                    Heuristic = 21,
                    DeviceMonitorOutcome = DeviceMonitorOutcome.Unknown,
                    Counts = new Counts
                    {
                        Copies = copies,
                        Pages = pagesByAll,
                        PagesBW = pagesByAll - pagesColorByAll,  // bw pages counted from color pages, not the other way around 
                        PagesColor = pagesColorByAll,
                        Sheets = sheetsByAll
                    },
                    FinishingOptions = GetFinishingOptions(ticket, ippFinishings)
                }
            };
            return job;
        }

        /// <summary>
        /// Merges finishing names from the IPP attribute and the ticket into one comma-joined
        /// string. For example, an IPP Staple value plus a collated ticket gives Staple and Collate
        /// joined by a comma. Returns null, not an empty string, when nothing applies.
        /// </summary>
        private static string GetFinishingOptions(PrintTicket ticket, IppAttribute ippFinishings)
        {
            // Only Enum values that are defined IPP finishings other than None are kept, named by
            // their enum text. A null attribute or null Values leaves ippValues null, and the
            // empty-array fallback below handles that.
            var ippValues =
                ippFinishings?.Values?.OfType<Enum>()
                    .Where(x => System.Enum.IsDefined(typeof(Evritro.Printing.Ipp.IppFinishings), x.Value) && x.Value != (int)Evritro.Printing.Ipp.IppFinishings.None)
                    .Select(x=> ((Evritro.Printing.Ipp.IppFinishings) x.Value).ToString()); ;
            //HashSet contains single instance of given key
            var result = new HashSet<string>(ippValues ?? new string[] { });
            //Stapling
            if (ticket.Stapling != null)
            {
                if (ticket.Stapling != System.Printing.Stapling.None &&
                    ticket.Stapling != System.Printing.Stapling.Unknown)
                {
                    // Stapling is added by its enum name, so it only merges with an IPP entry when
                    // the text is identical.
                    result.Add(ticket.Stapling.ToString());
                }
            }

            //Collate
            if (ticket.Collation == System.Printing.Collation.Collated)
            {
                result.Add("Collate");
            }
            return result.Count == 0 ? null : string.Join(",", result);
        }

        // Try to get job status information that contains the Pages attribute
        // JOB_INFO_1
        private int? GetPrintJobPages(string printerName, string jobId)
        {
            // Returns the spooler's TotalPages, or PagesPrinted when TotalPages is 0, and
            // otherwise null. A non-numeric jobId, a printer that will not open or a failed GetJob
            // also give null, and each null result is logged.
            var hPrinter = IntPtr.Zero;

            if (int.TryParse(jobId, out int jobInt) && NativeMethods.OpenPrinter(printerName, ref hPrinter, IntPtr.Zero))
            {
                try
                {
                    // This first call passes no buffer and is only used to learn the required size
                    // in needed, so its return value is ignored.
                    NativeMethods.GetJob(hPrinter, jobInt, 1, null, 0, out var needed);

                    var data = new byte[needed];
                    if (NativeMethods.GetJob(hPrinter, jobInt, 1, data, needed, out var dummy))
                    {
                        // The buffer is pinned so its address stays fixed while PtrToStructure
                        // copies it into a JobInfo1.
                        var pinnedData = GCHandle.Alloc(data, GCHandleType.Pinned);
                        var jobInfo1 =
                            (NativeMethods.JobInfo1)
                                Marshal.PtrToStructure(pinnedData.AddrOfPinnedObject(), typeof(NativeMethods.JobInfo1));
                        pinnedData.Free();
                        if (jobInfo1.TotalPages > 0)
                            return jobInfo1.TotalPages;
                        if (jobInfo1.PagesPrinted > 0)
                            return jobInfo1.PagesPrinted;
                    }
                }
                finally
                {
                    // The printer handle is closed whether or not the job could be read.
                    NativeMethods.ClosePrinter(hPrinter);
                }
            }

            _logger.LogInformation($"[{nameof(PrintScoutIntegration)}.{nameof(GetPrintJobPages)}] Cannot get Pages from job " + jobId);

            return null;
        }

        /// <summary>
        /// Returns null for files that do not end in .pdf (case-insensitive) and for any exception
        /// while opening or analysing. An error that the analyser reports in its result is kept in
        /// PdfPageCount.Error instead.
        /// </summary>
        private PdfPageCount AnalysePdf(string jobFile)
        {
            //Check jobFile type, accept pdf files only
            if (!jobFile.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                return null;
            try
            {
                using (var fileStream = File.OpenRead(jobFile))
                {
                    var pdfResult = PdfAnalyser.Analyse(fileStream);

                    _logger.LogInformation(
                        $"PdfAnalyser Pages:{pdfResult.Pages} ColorPages:{pdfResult.PagesColor} FileSize:{pdfResult.FileSize} ProcessTime:{pdfResult.ProcessTime.TotalMilliseconds}ms Error:{pdfResult.Exception?.Message}");

                    return new PdfPageCount(pdfResult.Pages, pdfResult.PagesColor, pdfResult.Exception?.Message);
                }
            }
            catch (Exception exception)
            {
                _logger.LogError("PdfAnalyser failed: " + exception.Message);
            }

            return null;
        }

        // return (<page count>, <color page count>)
        public static (int, int) ConsolidatePageCounts(PdfPageCount pdfPageCount, int? osPages, string jobId, ILogger logger)
        {
            // This check only logs; a null analyser result and an unknown spooler count compare
            // equal, so that case logs nothing.
            if (pdfPageCount?.Pages != osPages)
            {
                logger.LogWarning($"[{nameof(PrintScoutIntegration)}.{nameof(ConsolidatePageCounts)}] Different page counts detected. os-pages={osPages}; analyser-pages={pdfPageCount?.Pages}");
            }

            // An error-free analyser result with pages is used even when the spooler reports a
            // different count.
            if (pdfPageCount is { Error: null, Pages: > 0 })
            {
                return (pdfPageCount.Pages, pdfPageCount.PagesColor);
            }

            // Use PDF analyzer results only when job-pages is unknown but pdf-pages is known.
            // For the other cases if it fails to get desired result use default mock pages 'color pages'.
            if (!osPages.HasValue && pdfPageCount is { Pages: > 0 })
            {
                // Only reached when the analyser reported an error. With Pages 3 and no spooler
                // count, its own pair is returned; with osPages 5, the code falls through to (5,
                // 5).
                return (pdfPageCount.Pages, pdfPageCount.PagesColor);
            }

            // The fallback counts every page as color, so osPages 4 gives (4, 4); BuildJobMetaData
            // later zeroes the color count for black-and-white tickets.
            var pages = osPages ?? MockPagesWhenUnknown(jobId, logger);

            return (pages, pages);
        }

        /// <summary>
        /// Always returns 2 and logs a warning that names the job.
        /// </summary>
        private static int MockPagesWhenUnknown(string jobId, ILogger logger)
        {
            var pages = 2;
            logger.LogWarning($"[{nameof(PrintScoutIntegration)}.{nameof(MockPagesWhenUnknown)}] Set pages of job {jobId} to predefined {pages}");
            return pages;
        }

        /// <summary>
        /// Analyser outcome: the page and color-page counts, plus the analyser's error message, or
        /// null when it reported none.
        /// </summary>
        public class PdfPageCount
        {
            public PdfPageCount(int pages, int pagesColor, string error)
            {
                this.Pages = pages;
                PagesColor = pagesColor;
                this.Error = error;
            }

            public int Pages { get; }
            public int PagesColor { get; }
            public string Error { get; }
        }
    }
}
