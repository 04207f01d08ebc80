using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using ElteLix.Library;
using ElteLix.PrintAgent.PrintTracker;
using Xunit;

namespace PrintTracker.Tests
{
    public class PrintTrackerServiceTests
    {
        private class Recorder : TraceListener
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
            public override void Write(string message) => Lines.Enqueue(message);
            public override void WriteLine(string message) => Lines.Enqueue(message);
        }

        [Fact]
        public void The_started_service_hands_a_printed_job_to_capture_until_the_device_monitor_call()
        {
            // No registry here: the settings keep their defaults, so the default spool folder is made under SYSTEMROOT.
            string root = TestSpooler.NewDirectory();
            Environment.SetEnvironmentVariable("SYSTEMROOT", root);
            Directory.CreateDirectory(ElteLix.PrintAgent.PrintTracker.Resources.Registry.DefaultSpoolDirectoryValue.Replace("%SYSTEMROOT%", root));
            ServiceOperations.SetServiceStatus("ElteLix Print Scout Service", ServiceControllerStatus.Running);
            PrinterInformation printer = TestSpooler.AddPrinter();
            var recorder = new Recorder();
            Trace.Listeners.Add(recorder);
            var service = new PrintTrackerService();
            try
            {
                service.Start();
                int jobId = TestSpooler.AddJob(printer, PrintJobStatus.Printed);

                // The COM TaskMaster server is Windows-only: capture gets as far as telling the device monitor.
                Assert.True(TestSpooler.WaitUntil(() => recorder.Lines.Any(l => l.Contains("Informing PrintAgent of Job") && l.Contains(printer.UnqualifiedPrinterName))));
                Assert.True(TestSpooler.WaitUntil(() => recorder.Lines.Any(l => l.Contains("[PrintJobWatcher.PrintJobProcessedWithErrors] Job ID " + jobId + " "))));
            }
            finally
            {
                service.Stop();
                Trace.Listeners.Remove(recorder);
            }
        }

        [Fact]
        public void A_spooler_that_comes_back_up_is_reported_as_restarted()
        {
            ServiceOperations.SetServiceStatus("Spooler", ServiceControllerStatus.Stopped);
            var restarted = new BlockingCollection<EventArgs>();
            using (var monitor = new SpoolerRestartMonitor(TimeSpan.FromMilliseconds(20)))
            {
                monitor.SpoolerRestarted += (sender, e) => restarted.Add(e);
                monitor.StartMonitoring();
                Assert.False(restarted.TryTake(out _, 100));

                ServiceOperations.SetServiceStatus("Spooler", ServiceControllerStatus.Running);
                Assert.True(restarted.TryTake(out _, 5000));
            }
        }
    }
}
