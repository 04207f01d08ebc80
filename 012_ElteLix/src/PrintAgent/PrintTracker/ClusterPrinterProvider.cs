using System.Collections.Generic;

using ElteLix.Library;

namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// Provides a print provider that does not store any cache
	/// </summary>
	internal class ClusterPrinterProvider : IPrinterProvider
	{
		#region Public methods

		/// <summary>
		/// Gets the collection of printers with basic information
		/// </summary>
		/// <returns>a collection of printers with basic information</returns>
		public ICollection<PrinterInformation> GetPrinters()
		{
			// Cluster printers are listed on every call with nothing cached, and listing errors go
			// to the logging handler instead of the caller.
			return PrinterInformation.ListClusterPrinterInformation(ListPrinterOptions.All, PrinterInformation.ListPrinterInformationErrorLogException);
		}
		#endregion
	}
}
