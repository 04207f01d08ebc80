// Stand-in for ElteLix.Library's PrinterInformation (GetPrinter/EnumPrinters): answers from the in-memory spooler.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElteLix.Library
{
    public class PrinterInformation
    {
        public PrinterAttributes Attributes { get; set; }
        public bool ColorCapable { get; set; }
        public string Comment { get; set; }
        public string DriverName { get; set; }
        public string Location { get; set; }
        public string[] PortNames { get; set; } = new string[0];
        public string PrintProcessor { get; set; }
        public string UnqualifiedPrinterName { get; set; }
        /// <summary>Empty for a local printer; the virtual server's name for a cluster printer.</summary>
        public string ServerName { get; set; }
        public string ShareName { get; set; }
        public string SpoolDirectory { get; set; }

        public string QualifiedPrinterName => string.IsNullOrEmpty(ServerName) ? UnqualifiedPrinterName : "\\\\" + ServerName + "\\" + UnqualifiedPrinterName;

        public DriverInformation GetDriverInformation() => InMemorySpooler.FindDriver(DriverName);

        public static bool IsValidPrinter(string printerName) => InMemorySpooler.HasPrinter(printerName);

        public static PrinterInformation GetPrinterInformation(string printerName) => InMemorySpooler.FindPrinter(printerName);

        public static ICollection<PrinterInformation> ListLocalPrinterInformation(ListPrinterOptions options, Action<string, Exception> errorHandler)
        {
            return InMemorySpooler.ListPrinters().Where(p => string.IsNullOrEmpty(p.ServerName)).ToList();
        }

        public static ICollection<PrinterInformation> ListClusterPrinterInformation(ListPrinterOptions options, Action<string, Exception> errorHandler)
        {
            return InMemorySpooler.ListPrinters().Where(p => !string.IsNullOrEmpty(p.ServerName)).ToList();
        }

        /// <summary>Error handler for the listings: logs the printer that could not be read.</summary>
        public static void ListPrinterInformationErrorLogException(string printerName, Exception exception)
        {
            Log.ReportError("Unable to read the printer '{0}': {1}", printerName, exception.Message);
            Log.ReportException(exception);
        }

        internal PrinterInformation Clone()
        {
            var clone = (PrinterInformation)MemberwiseClone();
            clone.PortNames = (string[])PortNames.Clone();
            return clone;
        }
    }
}
