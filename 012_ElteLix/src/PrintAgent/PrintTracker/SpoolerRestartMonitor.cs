using System;
using System.ServiceProcess;

using ElteLix.Library;


namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// Polls the status of the Print Spooler service, triggering an event when it has been restarted.
	/// </summary>
	internal class SpoolerRestartMonitor : PollingMonitor
	{
		#region Fields
		private bool spoolerServiceRunning;
		private const string SpoolerServiceName = "Spooler";
		#endregion
		#region Constructors
		/// <summary>
		/// Creates an instance of the SpoolerRestartMonitor class
		/// </summary>
		/// <param name="defaultPollPeriod">the default poll frequency</param>
		public SpoolerRestartMonitor(TimeSpan defaultPollPeriod)
			: base(defaultPollPeriod)
		{ }
		#endregion

		#region Private methods and properites
		/// <summary>
		/// Determines the status of the Spooler service
		/// </summary>
		private void CheckSpoolerServiceStatus()
		{
			// A spooler that is not installed is treated as not running.
			bool isRunning = false;
			if (ServiceOperations.IsServiceInstalled(SpoolerRestartMonitor.SpoolerServiceName))
			{
				ServiceControllerStatus serviceState = ServiceOperations.GetServiceStatus(SpoolerRestartMonitor.SpoolerServiceName);
				isRunning = (ServiceControllerStatus.Running == serviceState);
			}

			this.spoolerServiceRunning = isRunning;
		}
		#endregion

		#region Protected methods
		/// <summary>
		/// Disposes of the object resources.
		/// </summary>
		/// <param name="disposing">whether the method is called from Dispose or from the finalizer</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// The timer is stopped only on an explicit Dispose; base.Dispose runs in the
					// finally block even if stopping throws.
					this.StopMonitoring();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Called when the poll timer elapses. Determines whether the Spooler service has been restarted.
		/// </summary>
		/// <param name="state"></param>
		protected override void OnPollTimer(Object state)
		{
			// The previous state must be captured before CheckSpoolerServiceStatus overwrites the
			// field.
			bool wasRunning = this.spoolerServiceRunning;
			this.CheckSpoolerServiceStatus();
			// Only a change from not running to running raises the event; a spooler that is still
			// running or has just stopped raises nothing.
			if (this.spoolerServiceRunning && !wasRunning)
			{
				// It was not running on last check, but now it is.
				Log.ReportDebug(5, "[SpoolerRestartMonitor.OnPollTimer] Spooler transitioned to running state.");
				this.OnSpoolerRestarted(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Triggers an event when the print spooler has been restarted.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnSpoolerRestarted(EventArgs e)
		{
			// Handlers run asynchronously, so a slow handler does not hold up the poll timer
			// callback.
			EventHelper.InvokeAsync<EventArgs>(this.SpoolerRestarted, this, e);
		}
		#endregion
		#region Public Methods

		/// <summary>
		/// Called to trigger monitoring of the Print Spooler service.
		/// </summary>
		public void StartMonitoring()
		{
			// Recording the current state before the timer starts keeps a spooler already running
			// at start from being reported as a restart on the first poll.
			this.CheckSpoolerServiceStatus();
			this.StartTimer(null);
		}

		/// <summary>
		/// Called to stop monitoring of the Print Spooler service.
		/// </summary>
		public void StopMonitoring()
		{
			this.StopTimer();
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// Event that is triggered when the print spooler has been restarted.
		/// </summary>
		public event EventHandler SpoolerRestarted;
		/// <summary>
		/// Determines whether the Print Spooler service is running.
		/// </summary>
		public bool SpoolerServiceRunning
		{
			get { return this.spoolerServiceRunning; }
		}
		#endregion
	}
}
