// Stand-in for the Windows printer-extension COM type library (printerextension.idl): the extension context, events,
// requests and the event manager that the print system drives. The print system itself is the host: this library
// only carries its calls; RaiseDriverEvent is where the host hands an event in.
using System;

namespace PrinterExtensionLib
{
    public interface IPrinterPropertyBag
    {
    }

    public interface PrinterQueue
    {
        string Name { get; }
    }

    public interface IPrinterExtensionRequest
    {
        void Cancel(int hrStatus, string bstrLogMessage);
        void Complete();
    }

    public interface IPrinterExtensionAsyncOperation
    {
        void Cancel();
    }

    public interface IPrinterExtensionContext
    {
        PrinterQueue PrinterQueue { get; }
        IPrintSchemaTicket PrintSchemaTicket { get; }
        IPrinterPropertyBag DriverProperties { get; }
        IPrinterPropertyBag UserProperties { get; }
    }

    public interface IPrinterExtensionContextCollection
    {
        uint Count { get; }
        IPrinterExtensionContext GetAt(uint ulIndex);
    }

    public interface IPrinterExtensionEventArgs : IPrinterExtensionContext
    {
        string BidiNotification { get; }
        Guid ReasonId { get; }
        IPrinterExtensionRequest Request { get; }
        string SourceApplication { get; }
        Guid DetailedReasonId { get; }
        int WindowModal { get; }
        IntPtr WindowParent { get; }
    }

    public delegate void IPrinterExtensionEvent_OnDriverEventEventHandler(IPrinterExtensionEventArgs pEventArgs);

    /// <summary>
    /// Delivers the print system's events for the printer drivers whose events are enabled.
    /// </summary>
    public class PrinterExtensionManager
    {
        private static event Action<Guid, IPrinterExtensionEventArgs> DriverEvent;
        private Guid? _driverId;

        public event IPrinterExtensionEvent_OnDriverEventEventHandler OnDriverEvent;

        public void EnableEvents(Guid printerDriverId)
        {
            if (_driverId == null)
            {
                DriverEvent += Deliver;
            }
            _driverId = printerDriverId;
        }

        public void DisableEvents()
        {
            DriverEvent -= Deliver;
            _driverId = null;
        }

        /// <summary>
        /// The host's side: hands a driver event to every manager that enabled events for that driver.
        /// </summary>
        public static void RaiseDriverEvent(Guid printerDriverId, IPrinterExtensionEventArgs eventArgs) => DriverEvent?.Invoke(printerDriverId, eventArgs);

        private void Deliver(Guid printerDriverId, IPrinterExtensionEventArgs eventArgs)
        {
            if (printerDriverId == _driverId)
            {
                OnDriverEvent?.Invoke(eventArgs);
            }
        }
    }
}
