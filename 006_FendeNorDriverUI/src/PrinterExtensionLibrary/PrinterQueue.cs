using System;

namespace FendeNorDriverUI.PrinterExtensionLibrary
{
    public class PrinterQueue : IPrinterQueue
    {
        private readonly PrinterExtensionLib.PrinterQueue _queue;

        public PrinterQueue(object comQueue)
        {
            _queue = (PrinterExtensionLib.PrinterQueue)comQueue;
        }

        public string Name => _queue?.Name;
    }

    public class PrinterPropertyBag : IPrinterPropertyBag
    {
        private readonly PrinterExtensionLib.IPrinterPropertyBag _bag;

        public PrinterPropertyBag(object comBag, PrintPropertyBagType bagType)
        {
            _bag = (PrinterExtensionLib.IPrinterPropertyBag)comBag;
            BagType = bagType;
        }

        public PrintPropertyBagType BagType { get; }
    }

    public class PrinterExtensionRequest : IPrinterExtensionRequest
    {
        private readonly PrinterExtensionLib.IPrinterExtensionRequest _request;

        public PrinterExtensionRequest(object comRequest)
        {
            _request = (PrinterExtensionLib.IPrinterExtensionRequest)comRequest;
        }

        public void Cancel(int hresult, string logMessage) => _request.Cancel(hresult, logMessage);

        public void Complete() => _request.Complete();
    }

    /// <summary>
    /// The events of one printer driver that the print system hands to this extension.
    /// </summary>
    public sealed class PrinterExtensionEventSource : IDisposable
    {
        private readonly PrinterExtensionLib.PrinterExtensionManager _manager = new PrinterExtensionLib.PrinterExtensionManager();

        public event EventHandler<PrinterExtensionEventArgs> OnDriverEvent;

        public PrinterExtensionEventSource(Guid printerDriverId)
        {
            _manager.OnDriverEvent += eventArgs => OnDriverEvent?.Invoke(this, new PrinterExtensionEventArgs(eventArgs));
            _manager.EnableEvents(printerDriverId);
        }

        public void Dispose() => _manager.DisableEvents();
    }
}
