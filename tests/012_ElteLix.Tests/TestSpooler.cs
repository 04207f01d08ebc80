using System;
using System.IO;
using ElteLix.Library;
using Xunit;

// The stand-in spooler and service states are process-wide: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrintTracker.Tests
{
    /// <summary>Fills the stand-in spooler: a printer of its own per test, with its spool folder.</summary>
    internal static class TestSpooler
    {
        public static string NewDirectory()
        {
            string path = Path.Combine(Path.GetTempPath(), "tracker-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static PrinterInformation AddPrinter(PrinterAttributes attributes = PrinterAttributes.KeepPrintedJobs)
        {
            var printer = new PrinterInformation
            {
                UnqualifiedPrinterName = "P-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                Attributes = attributes,
                PortNames = new[] { "LPT1:", "FILE:" },
                DriverName = "Test Driver",
                SpoolDirectory = NewDirectory(),
            };
            InMemorySpooler.AddPrinter(printer);
            return printer;
        }

        public static int AddJob(PrinterInformation printer, PrintJobStatus status, string document = "Report.docx", int spoolBytes = 64)
        {
            int jobId = InMemorySpooler.AddJob(printer.QualifiedPrinterName, new PrintJobInformation
            {
                Status = PrintJobStatus.Printing,
                DocumentName = document,
                UserName = "jdoe",
                UserDomainName = "CORP",
                SubmittedUtc = DateTime.UtcNow,
                Size = spoolBytes,
                DataType = "RAW",
            });
            if (spoolBytes >= 0)
                File.WriteAllBytes(Path.Combine(printer.SpoolDirectory, "Job " + jobId + ".rpj"), new byte[spoolBytes]);
            // The job spools while printing and reaches its status once its spool file is complete.
            if (status != PrintJobStatus.Printing)
                InMemorySpooler.SetJobStatus(printer.QualifiedPrinterName, jobId, status);
            return jobId;
        }

        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 5000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }
    }
}
