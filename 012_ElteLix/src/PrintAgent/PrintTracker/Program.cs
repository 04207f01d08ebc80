using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace ElteLix.PrintAgent.PrintTracker
{
	internal static class Program
	{
		public const string TrackerServiceName = "ElteLix Print Tracker";

		/// <summary>
		/// Runs the tracker as a Windows service, or in the console (interactive, or with --console) until Enter is
		/// pressed.
		/// </summary>
		private static void Main(string[] args)
		{
			using (var tracker = new PrintTrackerService())
			{
				if (Environment.UserInteractive || args.Contains("--console"))
				{
					Trace.Listeners.Add(new ConsoleTraceListener());
					tracker.Start();
					Console.WriteLine("Print tracker running; press Enter to stop.");
					Console.ReadLine();
				}
				else
				{
					ServiceBase.Run(new WindowsService(tracker));
				}
			}
		}

		private class WindowsService : ServiceBase
		{
			private readonly PrintTrackerService tracker;

			public WindowsService(PrintTrackerService tracker)
			{
				this.tracker = tracker;
				ServiceName = TrackerServiceName;
			}

			protected override void OnStart(string[] args)
			{
				tracker.Start();
			}

			protected override void OnStop()
			{
				tracker.Stop();
			}
		}
	}
}
