using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using ElteLix.Library;

namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// The print tracker service: watches the queues of the listed printers, captures each printed job and hands
	/// the outcome back to the watcher. Jobs wait in their queues while a fault check fails.
	/// </summary>
	internal class PrintTrackerService : IDisposable
	{
		private readonly object processLock = new object();
		private readonly HashSet<string> watchedQueues = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private PrintJobWatcher watcher;
		private PrintJobProcessor processor;
		private SpoolerRestartMonitor spoolerMonitor;
		private IPrinterProvider printerProvider;
		private List<IFaultTest> faultTests;
		private Timer queueTimer;
		private bool faultCheckingEnabled;
		private int faultCheckJobFrequency;
		private int jobsSinceFaultCheck;
		private bool faulted;

		public void Start()
		{
			if (!Settings.ZeroImpactMode)
			{
				Log.ReportInfo("[PrintTrackerService.Start] Zero-impact mode is off: the profiler print processor captures the jobs, no queue is watched.");
				return;
			}
			string spoolDirectory = ZeroImpactPrinterProcessor.ValidateTrackerSpoolDirectory(Settings.TrackerSpoolDirectory);
			processor = new PrintJobProcessor(spoolDirectory, Settings.JobTag);
			faultCheckingEnabled = Settings.FaultCheckingEnabled;
			faultCheckJobFrequency = Settings.FaultCheckJobFrequency;
			faultTests = new List<IFaultTest> { new DiskSpaceFaultTest(spoolDirectory, Settings.MinDiskSpaceLimit), new ComTaskMasterFaultTest() };

			watcher = new PrintJobWatcher(Settings.MissedJobPollPeriod)
			{
				MaxPrintJobProcessingFailures = Settings.MaxPrintJobProcessingFailures,
				StalledJobCheckInterval = Settings.StalledJobCheckInterval,
			};
			foreach (KeyValuePair<string, PrintJobStatus> state in Settings.StalledJobPurgeStates)
				watcher.StalledJobPurgeStates[state.Key] = state.Value;
			watcher.NewPrintJob += OnNewPrintJob;
			processor.PrintJobProcessed += (sender, e) => watcher.PrintJobProcessed(e.PrinterName, e.JobId);
			processor.PrintJobProcessingError += (sender, e) => watcher.PrintJobProcessedWithErrors(e.PrinterName, e.JobId);

			printerProvider = ClusterInformation.IsClusterServer ? (IPrinterProvider)new ClusterPrinterProvider() : new BasicPrinterProvider();
			RefreshQueues(false);

			// After a spooler restart the change notifications are gone: every queue is watched anew.
			spoolerMonitor = new SpoolerRestartMonitor(Settings.SpoolerMonitorPollPeriod);
			spoolerMonitor.SpoolerRestarted += (sender, e) => RefreshQueues(true);
			spoolerMonitor.StartMonitoring();

			TimeSpan queuePollPeriod = Settings.QueueMonitorPollPeriod;
			queueTimer = new Timer(state => RefreshQueues(false), null, queuePollPeriod, queuePollPeriod);
		}

		public void Stop()
		{
			queueTimer?.Dispose();
			spoolerMonitor?.Dispose();
			watcher?.Dispose();
			queueTimer = null;
			spoolerMonitor = null;
			watcher = null;
		}

		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// Watches the queues of the listed printers that keep printed jobs, and stops watching queues that are gone.
		/// </summary>
		private void RefreshQueues(bool spoolerRestarted)
		{
			try
			{
				lock (watchedQueues)
				{
					if (spoolerRestarted)
					{
						watcher.RemoveAllWatchedQueues();
						watchedQueues.Clear();
					}
					var queues = new HashSet<string>(printerProvider.GetPrinters()
						.Where(p => PrinterAttributes.KeepPrintedJobs == (p.Attributes & PrinterAttributes.KeepPrintedJobs))
						.Select(p => p.QualifiedPrinterName), StringComparer.OrdinalIgnoreCase);
					string[] gone = watchedQueues.Where(q => !queues.Contains(q)).ToArray();
					if (gone.Length > 0)
					{
						watcher.RemoveWatchedQueues(gone);
						watchedQueues.ExceptWith(gone);
					}
					foreach (string queue in queues.Where(q => !watchedQueues.Contains(q)))
					{
						try
						{
							watcher.AddWatchedQueues(queue);
							watchedQueues.Add(queue);
						}
						catch (Exception ex)
						{
							Log.ReportError("[PrintTrackerService.RefreshQueues] Unable to watch the queue '{0}': {1}", queue, ex.Message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.ReportError("[PrintTrackerService.RefreshQueues] Error: {0}", ex.Message);
				Log.ReportException(ex);
			}
		}

		private void OnNewPrintJob(object sender, PrintJobEventArgs e)
		{
			lock (processLock)
			{
				if (IsFaulted())
					return;
				PrintJobInformation jobInfo;
				try
				{
					jobInfo = PrintJobInformation.GetPrintJobInformation(e.PrinterName, e.JobId, true);
				}
				catch (Exception)
				{
					watcher.PrintJobProcessedWithErrors(e.PrinterName, e.JobId);
					return;
				}
				processor.ProcessJob(jobInfo);
			}
		}

		/// <summary>
		/// Runs the fault tests every FaultCheckJobFrequency jobs, and before each job while a fault lasts.
		/// </summary>
		private bool IsFaulted()
		{
			if (!faultCheckingEnabled || (!faulted && ++jobsSinceFaultCheck < faultCheckJobFrequency))
				return false;
			jobsSinceFaultCheck = 0;
			string errorMessage;
			faulted = FaultConditions.Check(faultTests, out errorMessage);
			if (faulted)
				Log.ReportError("[PrintTrackerService.IsFaulted] Job capture waits: {0}", errorMessage);
			return faulted;
		}
	}
}
