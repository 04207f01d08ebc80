/*
 * Adapts a native printer extension context to this library's interface. Each property reads the
 * matching member of the wrapped object and wraps the result in this library's queue, ticket or
 * property bag type. No wrapper is cached, so every read builds a new one.
 */
using PrinterExtensionLib;
using System;
using System.Collections.Generic;

namespace FendeNorDriverUI.PrinterExtensionLibrary
{
    public class PrinterExtensionContext : IPrinterExtensionContext
    {
        public IPrinterQueue Queue
        {
            get { return new PrinterQueue(_context.PrinterQueue); }
        }
        public IPrintSchemaTicket Ticket
        {
            get { return new PrintSchemaTicket(_context.PrintSchemaTicket); }
        }
        public IPrinterPropertyBag DriverProperties
        {
            get
            {
                // Any exception while reading or wrapping the driver properties gives null.
                // Callers must check for null here.
                try { return new PrinterPropertyBag(_context.DriverProperties, PrintPropertyBagType.DriverProperties); }
                catch (Exception) { return null; }
            }
        }
        public IPrinterPropertyBag UserProperties
        {
            // Unlike DriverProperties, failures here are not caught and reach the caller.
            get { return new PrinterPropertyBag(_context.UserProperties, PrintPropertyBagType.UserProperties); }
        }

        public PrinterExtensionContext(object comContext)
        {
            // The cast throws InvalidCastException when the object does not implement the native
            // context interface.
            _context = (PrinterExtensionLib.IPrinterExtensionContext)comContext;
        }

        private PrinterExtensionLib.IPrinterExtensionContext _context;

        /// <summary>
        /// Being private, this constructor leaves the object-taking constructor as the only way in
        /// from outside the class.
        /// </summary>
        private PrinterExtensionContext() { }
    }
}
