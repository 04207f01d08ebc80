using System.Collections.Generic;

using ElteLix.Library;


namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// Provides a basic, non-caching way to get printers
	/// </summary>
	internal class BasicPrinterProvider : IPrinterProvider
	{
		#region Public methods

		/// <summary>
		/// Gets the collection of printers with basic information
		/// </summary>
		/// <returns>a collection of printers with basic information</returns>
		public ICollection<PrinterInformation> GetPrinters()
		{
			// Local printers are listed fresh on every call; errors while listing are handled by
			// the logging handler passed in rather than thrown.
			Log.ReportDebug(10, "[BasicPrinterProvider.GetPrinters] Using Basic Printer Provider to get printer list.");
			return PrinterInformation.ListLocalPrinterInformation(ListPrinterOptions.All, PrinterInformation.ListPrinterInformationErrorLogException);
		}

		#endregion
	}
}
