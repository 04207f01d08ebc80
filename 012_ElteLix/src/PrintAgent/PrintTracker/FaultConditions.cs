using System;
using System.Collections.Generic;
using System.Globalization;

using ElteLix.Library;

namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// Provides a mechanism for checking fault conditions.
	/// </summary>
	internal static class FaultConditions
	{
		#region Public methods
		/// <summary>
		/// Run the supplied tests.
		/// </summary>
		/// <param name="tests"></param>
		/// <param name="errorMessage"></param>
		/// <returns></returns>
		public static bool Check(ICollection<IFaultTest> tests, out string errorMessage)
		{
			if (tests == null)
			{
				throw new ArgumentNullException("tests");
			}

			// Tests run in collection order, and the first fault stops the run, so errorMessage
			// describes only that test.
			Log.ReportDebug(10, "[FaultConditions.Check] Running {0} tests.", tests.Count);
			bool isFaulted = false;
			errorMessage = null;
			// An empty collection returns false with a null message.
			foreach (IFaultTest test in tests)
			{
				try
				{
					// Every test overwrites errorMessage, so after a clean run it holds whatever
					// the last test set, which is null for the tests shown here.
					isFaulted = test.IsFaulted(out errorMessage);
				}
				catch (Exception ex)
				{
					// Since any test may throw an arbitrary exception, we have to catch exceptions
					// thrown by the test. If the test throws an exception, consider it faulted.
					Log.ReportError("[FaultConditions.Check] An error occurred while running the test '{0}': {1}",
						test.TestName, ex.Message);
					Log.ReportException(ex);
					errorMessage = String.Format(CultureInfo.CurrentCulture,
						Resources.SR.ErrorRunningFaultTest, test.TestName, ex.Message);
					// A test that throws counts as a fault, so a broken check can never hide a
					// real problem.
					isFaulted = true;
				}
				if (isFaulted)
				{
					break;
				}
			}

			return isFaulted;
		}
		#endregion
	}
}
