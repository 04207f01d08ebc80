/*
 * Reports a fault unless a specific Windows service is both installed and running, and returns a
 * localized message when it does.
 */
using System.ServiceProcess;

using ElteLix.Library;

namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// Provides a test that checks if the COM TaskMaster service is running.
	/// </summary>
	internal class ComTaskMasterFaultTest : IFaultTest
	{
		#region Public methods and properties

		public bool IsFaulted(out string errorMessage)
		{
			Log.ReportDebug(10, "[ComTaskMasterFaultTest.IsFaulted] Checking whether the COM TaskMaster is running.");
			// The result starts as faulted, so a missing service also counts as a fault; only a
			// Running status clears it.
			bool isFaulted = true;
			errorMessage = null;
			
			if (ServiceOperations.IsServiceInstalled("ElteLix Print Scout Service"))
			{
				isFaulted = ServiceControllerStatus.Running != ServiceOperations.GetServiceStatus("ElteLix Print Scout Service");
			}

			if (isFaulted)
			{
				errorMessage = Resources.SR.FaultComTaskMasterNotRunning;
			}

			return isFaulted;
		}

		public string TestName
		{
			get { return "ComTaskMaster Test"; }
		}
		#endregion
	}
}
