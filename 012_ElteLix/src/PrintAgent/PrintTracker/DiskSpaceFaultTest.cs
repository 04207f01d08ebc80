using System;
using System.Globalization;
using System.IO;

using ElteLix.Library;


namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// Provides a test that checks that there is sufficient disk space on the drive containing the
	/// Tracker\Spool directory.
	/// </summary>
	internal class DiskSpaceFaultTest : IFaultTest
	{
		#region Fields
		private long minDiskSpace;
		private DriveInfo rootDriveInfo;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates an instance of the DiskSpaceFaultTest class.
		/// </summary>
		public DiskSpaceFaultTest(string trackerSpoolDir, long minDiskSpace)
		{
			// Only the drive root of the spool directory is measured, so free space is for the
			// whole volume, not a quota on the folder.
			this.rootDriveInfo = new DriveInfo(Path.GetPathRoot(trackerSpoolDir));
			// A drive that is not ready, such as a missing or unmounted volume, is rejected at
			// construction instead of on every check.
			if (!this.rootDriveInfo.IsReady)
			{
				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, ElteLix.PrintAgent.PrintTracker.Resources.SR.ErrorDriveIsNotValid, this.rootDriveInfo.Name));
			}
			this.minDiskSpace = minDiskSpace;
		}
		#endregion

		#region Public methods and properties
		public bool IsFaulted(out string errorMessage)
		{
			Log.ReportDebug(10, "[DiskSpaceFaultTest.IsFaulted] Checking that the drive '{0}' has at least {1:N0} MiB of free space.", rootDriveInfo.Name, this.minDiskSpace);
			errorMessage = null;
			// Integer division rounds down, so 1,572,863 bytes becomes 1 MiB; minDiskSpace must
			// therefore be given in MiB.
			long availableFreeSpace = this.rootDriveInfo.AvailableFreeSpace / 1024 / 1024; // Convert to MiB.
			// Exactly minDiskSpace MiB free passes; one MiB less faults.
			bool isFaulted = availableFreeSpace < this.minDiskSpace;
			if (isFaulted)
			{
				errorMessage = String.Format(CultureInfo.CurrentCulture, ElteLix.PrintAgent.PrintTracker.Resources.SR.FaultInsufficientDiskSpace, this.rootDriveInfo.Name, availableFreeSpace, this.minDiskSpace);
			}

			return isFaulted;
		}

		public string TestName
		{
			get { return "Disk Space Test"; }
		}
		#endregion
	}
}
