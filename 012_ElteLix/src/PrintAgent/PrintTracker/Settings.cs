using System;
using System.Collections.Generic;

using ElteLix.Library;

using Microsoft.Win32;

using R = ElteLix.PrintAgent.PrintTracker.Resources.Registry;

namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// The tracker's settings in HKLM under the tracker key (value names in Resources.Registry). Poll periods are in
	/// seconds and the disk space limit in MiB. A value that is missing or cannot be read keeps its default.
	/// </summary>
	internal static class Settings
	{
		// The tracker key lives in the 32-bit registry view, which a 64-bit process reaches through WOW6432Node.
		private static string TrackerRootKey
		{
			get { return Environment.Is64BitProcess ? R.TrackerRootKeyW32 : R.TrackerRootKeyW64; }
		}

		public static bool QueryJobAttributes { get { return ReadInt(null, R.QueryJobAttributesValue, 0) != 0; } }
		public static bool ZeroImpactMode { get { return ReadInt(null, R.ZeroImpactMode, 1) != 0; } }
		public static string JobTag { get { return ReadValue(null, R.JobTagValue) as string; } }
		public static string TrackerSpoolDirectory { get { return ReadValue(null, R.TrackerSpoolDirectoryValue) as string; } }
		public static TimeSpan QueueMonitorPollPeriod { get { return TimeSpan.FromSeconds(ReadInt(null, R.QueueMonitorPollPeriodValue, 60)); } }
		public static TimeSpan MissedJobPollPeriod { get { return TimeSpan.FromSeconds(ReadInt(null, R.MissedJobPollPeriodValue, 30)); } }
		public static TimeSpan SpoolerMonitorPollPeriod { get { return TimeSpan.FromSeconds(ReadInt(null, R.SpoolerMonitorPollPeriodValue, 10)); } }
		public static int StalledJobCheckInterval { get { return ReadInt(null, R.StalledJobCheckIntervalValue, 3); } }
		public static int MaxPrintJobProcessingFailures { get { return ReadInt(null, R.MaxPrintJobProcessingFailuresValue, 5); } }
		public static bool FaultCheckingEnabled { get { return ReadInt(R.FaultToleranceSubKey, R.FaultCheckingEnabledValue, 1) != 0; } }
		public static int FaultCheckJobFrequency { get { return ReadInt(R.FaultToleranceSubKey, R.FaultCheckJobFrequencyValue, 1); } }
		public static long MinDiskSpaceLimit { get { return ReadInt(R.FaultToleranceSubKey, R.MinDiskSpaceLimitValue, 100); } }

		/// <summary>
		/// The values of the StalledJobPurgeStates key: each names a job status (a DWORD) that marks a stalled job.
		/// </summary>
		public static IDictionary<string, PrintJobStatus> StalledJobPurgeStates
		{
			get
			{
				var states = new Dictionary<string, PrintJobStatus>();
				try
				{
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TrackerRootKey + R.StalledJobPurgeStatesSubKey))
					{
						foreach (string name in key?.GetValueNames() ?? new string[0])
						{
							if (key.GetValue(name) is int status)
								states[name] = (PrintJobStatus)status;
						}
					}
				}
				catch (Exception ex)
				{
					Log.ReportDebug(10, "[Settings.StalledJobPurgeStates] Unable to read the stalled job states: {0}", ex.Message);
				}
				return states;
			}
		}

		private static int ReadInt(string subKey, string valueName, int defaultValue)
		{
			return ReadValue(subKey, valueName) is int value ? value : defaultValue;
		}

		private static object ReadValue(string subKey, string valueName)
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TrackerRootKey + subKey))
				{
					return key?.GetValue(valueName);
				}
			}
			catch (Exception ex)
			{
				Log.ReportDebug(10, "[Settings.ReadValue] Unable to read the setting '{0}': {1}", valueName, ex.Message);
				return null;
			}
		}
	}
}
