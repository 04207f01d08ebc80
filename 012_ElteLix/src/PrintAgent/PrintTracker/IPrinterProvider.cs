using System.Collections.Generic;

using ElteLix.Library;

namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// Lists the printers whose queues the tracker watches.
	/// </summary>
	internal interface IPrinterProvider
	{
		ICollection<PrinterInformation> GetPrinters();
	}
}
