/*
 * Presents a native collection of printer contexts as an enumerable of this library's contexts,
 * wrapping each item only as it is enumerated.
 */
using PrinterExtensionLib;
using System;
using System.Collections.Generic;

namespace FendeNorDriverUI.PrinterExtensionLibrary
{
    public sealed class PrinterQueuesEnumeratedEventArgs : EventArgs, IEnumerable<IPrinterExtensionContext>
    {
        public IEnumerator<IPrinterExtensionContext> GetEnumerator()
        {
            // Indexes run from 0 to Count minus 1. An empty collection yields nothing. Count is
            // read again on each pass, so the loop follows changes in the native count.
            for (UInt32 i = 0; i < _contextCollection.Count; ++i)
                yield return new PrinterExtensionContext(_contextCollection.GetAt(i));
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator shares the generic one's behaviour.
            return GetEnumerator();
        }

        internal PrinterQueuesEnumeratedEventArgs(PrinterExtensionLib.IPrinterExtensionContextCollection contextCollection)
        {
            _contextCollection = contextCollection;
        }

        private PrinterExtensionLib.IPrinterExtensionContextCollection _contextCollection;
    }
}
