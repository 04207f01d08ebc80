using System.Collections.Concurrent;
using System.IO;
using System.Xml;
using ElteLix.Library;
using ElteLix.PrintAgent;
using ElteLix.PrintAgent.PrintTracker;
using Xunit;

namespace PrintTracker.Tests
{
    public class PrintJobProcessorTests
    {
        [Fact]
        public void A_tagged_job_is_written_as_a_finished_batch_with_the_printer_and_no_job()
        {
            PrinterInformation printer = TestSpooler.AddPrinter(attributes: 0);
            int jobId = TestSpooler.AddJob(printer, PrintJobStatus.Printed, document: "Statement #internal");
            string trackerSpool = TestSpooler.NewDirectory();
            var processor = new PrintJobProcessor(trackerSpool, "#internal");
            var processed = new BlockingCollection<PrintJobEventArgs>();
            processor.PrintJobProcessed += (sender, e) => processed.Add(e);

            processor.ProcessJob(PrintJobInformation.GetPrintJobInformation(printer.QualifiedPrinterName, jobId, true));

            Assert.True(processed.TryTake(out PrintJobEventArgs e, 5000));
            Assert.Equal(jobId, e.JobId);
            string batch = Assert.Single(Directory.GetFiles(trackerSpool));
            Assert.Equal(".rpc", Path.GetExtension(batch));
            var xml = new XmlDocument();
            xml.Load(batch);
            XmlNamespaceManager ns = NamespaceConstants.FormXmlNamespaceManager(xml);
            Assert.Equal(printer.UnqualifiedPrinterName, xml.SelectSingleNode("//lp:LogicalPrinter/lp:PrinterName", ns).InnerText);
            Assert.Empty(xml.DocumentElement.LastChild.ChildNodes);
        }

        [Fact]
        public void An_empty_spool_file_is_skipped_and_a_missing_one_is_an_error()
        {
            PrinterInformation printer = TestSpooler.AddPrinter();
            int empty = TestSpooler.AddJob(printer, PrintJobStatus.Printed, spoolBytes: 0);
            int missing = TestSpooler.AddJob(printer, PrintJobStatus.Printed, spoolBytes: -1);
            string trackerSpool = TestSpooler.NewDirectory();
            var processor = new PrintJobProcessor(trackerSpool, null);
            var outcomes = new BlockingCollection<string>();
            processor.PrintJobProcessed += (sender, e) => outcomes.Add("processed " + e.JobId);
            processor.PrintJobProcessingError += (sender, e) => outcomes.Add("error " + e.JobId);

            processor.ProcessJob(PrintJobInformation.GetPrintJobInformation(printer.QualifiedPrinterName, empty, true));
            Assert.True(outcomes.TryTake(out string first, 5000));
            processor.ProcessJob(PrintJobInformation.GetPrintJobInformation(printer.QualifiedPrinterName, missing, true));
            Assert.True(outcomes.TryTake(out string second, 5000));

            Assert.Equal(("processed " + empty, "error " + missing), (first, second));
            Assert.Empty(Directory.GetFiles(trackerSpool));
        }
    }
}
