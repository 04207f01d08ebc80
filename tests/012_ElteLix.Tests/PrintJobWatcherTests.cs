using System;
using System.Collections.Concurrent;
using System.Linq;
using ElteLix.Library;
using ElteLix.PrintAgent.PrintTracker;
using Xunit;

namespace PrintTracker.Tests
{
    public class PrintJobWatcherTests
    {
        private static int QueueLength(PrinterInformation printer) => PrintJobInformation.ListPrintJobs(printer.QualifiedPrinterName, 0, 100).Count;

        [Fact]
        public void A_printed_job_is_reported_once_and_removed_when_processed()
        {
            PrinterInformation printer = TestSpooler.AddPrinter();
            var reported = new BlockingCollection<PrintJobEventArgs>();
            using (var watcher = new PrintJobWatcher(TimeSpan.FromMinutes(5)))
            {
                watcher.NewPrintJob += (sender, e) => reported.Add(e);
                watcher.AddWatchedQueues(printer.QualifiedPrinterName);

                TestSpooler.AddJob(printer, PrintJobStatus.Printing);
                int jobId = TestSpooler.AddJob(printer, PrintJobStatus.Printed);

                Assert.True(reported.TryTake(out PrintJobEventArgs e, 5000));
                Assert.Equal((printer.QualifiedPrinterName, jobId), (e.PrinterName, e.JobId));
                watcher.PrintJobProcessed(e.PrinterName, e.JobId);

                Assert.Equal(1, QueueLength(printer));
                Assert.False(reported.TryTake(out _, 200));
            }
        }

        [Fact]
        public void A_job_is_deleted_once_processing_fails_as_often_as_allowed()
        {
            PrinterInformation printer = TestSpooler.AddPrinter();
            using (var watcher = new PrintJobWatcher(TimeSpan.FromMinutes(5)) { MaxPrintJobProcessingFailures = 2 })
            {
                watcher.AddWatchedQueues(printer.QualifiedPrinterName);
                int jobId = TestSpooler.AddJob(printer, PrintJobStatus.Printed);

                watcher.PrintJobProcessedWithErrors(printer.QualifiedPrinterName, jobId);
                Assert.Equal(1, QueueLength(printer));
                watcher.PrintJobProcessedWithErrors(printer.QualifiedPrinterName, jobId);
                Assert.Equal(0, QueueLength(printer));
            }
        }

        [Fact]
        public void Polling_deletes_jobs_stuck_in_a_stalled_state_only()
        {
            PrinterInformation printer = TestSpooler.AddPrinter();
            using (var watcher = new PrintJobWatcher(TimeSpan.FromMilliseconds(20)) { StalledJobCheckInterval = 2 })
            {
                watcher.StalledJobPurgeStates["Error"] = (PrintJobStatus)0x2;
                int stalled = TestSpooler.AddJob(printer, (PrintJobStatus)0x2);
                int printing = TestSpooler.AddJob(printer, PrintJobStatus.Printing);
                watcher.AddWatchedQueues(printer.QualifiedPrinterName);

                Assert.True(TestSpooler.WaitUntil(() => QueueLength(printer) == 1));
                Assert.Equal(printing, PrintJobInformation.ListPrintJobs(printer.QualifiedPrinterName, 0, 10).Single().JobId);
            }
        }

        [Fact]
        public void A_poll_reads_each_job_once_when_the_queue_fills_more_than_one_page()
        {
            PrinterInformation printer = TestSpooler.AddPrinter();
            var reported = new BlockingCollection<PrintJobEventArgs>();
            using (var watcher = new PrintJobWatcher(TimeSpan.FromSeconds(1)) { StalledJobCheckInterval = 2 })
            {
                watcher.StalledJobPurgeStates["Error"] = (PrintJobStatus)0x2;
                watcher.NewPrintJob += (sender, e) => reported.Add(e);
                for (int i = 0; i < 9; i++)
                    TestSpooler.AddJob(printer, PrintJobStatus.Printing);
                // The stalled job closes the first page of ten; the printed job is on the second.
                TestSpooler.AddJob(printer, (PrintJobStatus)0x2);
                TestSpooler.AddJob(printer, PrintJobStatus.Printed);
                watcher.AddWatchedQueues(printer.QualifiedPrinterName);

                // The printed job is reported once the first poll has read the whole queue, in
                // which the stalled job was seen once: too few times to be deleted.
                Assert.True(reported.TryTake(out _, 5000));
                Assert.Equal(11, QueueLength(printer));
            }
        }

        [Fact]
        public void A_queue_that_does_not_keep_printed_jobs_is_refused()
        {
            PrinterInformation printer = TestSpooler.AddPrinter(attributes: 0);
            using (var watcher = new PrintJobWatcher(TimeSpan.FromMinutes(5)))
            {
                Assert.Throws<PSException>(() => watcher.AddWatchedQueues(printer.QualifiedPrinterName));
                Assert.Throws<InvalidOperationException>(() => watcher.AddWatchedQueues("no such printer"));
            }
        }
    }
}
