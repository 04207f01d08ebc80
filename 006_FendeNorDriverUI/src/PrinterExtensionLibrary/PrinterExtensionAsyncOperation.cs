/*
 * Wraps a native asynchronous printer extension operation in this library's interface, and
 * forwards cancellation to it.
 */
using PrinterExtensionLib;

namespace FendeNorDriverUI.PrinterExtensionLibrary
{
    internal sealed class PrinterExtensionAsyncOperation : IPrinterExtensionAsyncOperation
    {
        public void Cancel()
        {
            // The request goes straight to the wrapped operation, so the native object decides
            // what cancelling means.
            _asyncOperation.Cancel();
        }

        internal PrinterExtensionAsyncOperation(PrinterExtensionLib.IPrinterExtensionAsyncOperation asyncOperation)
        {
            _asyncOperation = asyncOperation;
        }

        private PrinterExtensionLib.IPrinterExtensionAsyncOperation _asyncOperation;
    }
}
