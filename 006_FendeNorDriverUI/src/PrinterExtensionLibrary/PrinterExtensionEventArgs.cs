/*
 * Adapts a native printer extension event to this library's event arguments. Event details such as
 * the reason, source application and parent window come from the native event interface. Queue,
 * ticket and property bag reads go through a PrinterExtensionContext built from the same native
 * object. That object must therefore implement both native interfaces.
 */
using PrinterExtensionLib;
using System;
using System.Collections.Generic;

namespace FendeNorDriverUI.PrinterExtensionLibrary
{
    public class PrinterExtensionEventArgs : EventArgs, IPrinterExtensionEventArgs
    {
        public string BidiNotification
        {
            get { return _eventArgs.BidiNotification; }
        }
        public Guid ReasonId
        {
            get { return _eventArgs.ReasonId; }
        }
        public IPrinterExtensionRequest Request
        {
            // A new request wrapper is made on every read.
            get { return new PrinterExtensionRequest(_eventArgs.Request); }
        }
        public string SourceApplication
        {
            get { return _eventArgs.SourceApplication; }
        }
        public Guid DetailedReasonId
        {
            get { return _eventArgs.DetailedReasonId; }
        }
        public bool WindowModal
        {
            // The native value is a number, and anything nonzero counts as modal. For example, 0
            // gives false, while 1 or 2 gives true.
            get { return _eventArgs.WindowModal != 0 ? true : false; }
        }
        public IntPtr WindowParent
        {
            get { return _eventArgs.WindowParent; }
        }
        public IPrinterQueue Queue
        {
            get { return _context.Queue; }
        }
        public IPrintSchemaTicket Ticket
        {
            get { return _context.Ticket; }
        }
        public IPrinterPropertyBag DriverProperties
        {
            // This passes on the context's behaviour, so a failed driver property read gives null
            // here too.
            get { return _context.DriverProperties; }
        }
        public IPrinterPropertyBag UserProperties
        {
            get { return _context.UserProperties; }
        }

        public PrinterExtensionEventArgs(object eventArgs)
        {
            // Both casts throw InvalidCastException if the object lacks the needed interface.
            _eventArgs = (PrinterExtensionLib.IPrinterExtensionEventArgs)eventArgs;
            _context = new PrinterExtensionContext(eventArgs);
        }

        private PrinterExtensionLib.IPrinterExtensionEventArgs _eventArgs;
        private PrinterExtensionContext _context;
    }
}
