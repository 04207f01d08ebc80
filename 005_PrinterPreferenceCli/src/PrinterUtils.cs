/*
 * Helpers for finding a local print queue by name and for converting print tickets to and from XML
 * documents. VerifyQueueExists lists the local server's queues and matches the name without regard
 * to case. It then reopens the match with access rights chosen by scope.
 */
using System;
using System.IO;
using System.Linq;
using System.Printing;
using System.Xml;
using Serilog;

namespace PrinterPreferenceCli
{
    public static class PrinterUtils
    {
        public enum Scope
        {
            Printer = 8,
            User = 9,
        }

        public static PrintQueue? VerifyQueueExists(this string queueName, Scope scope)
        {
            Log.Logger.Information("Verify printer {QueueName}", queueName);

            // Printer scope needs administrate access to change the default ticket; User scope
            // opens with use access only.
            var access = scope == Scope.Printer
                ? PrintSystemDesiredAccess.AdministratePrinter
                : PrintSystemDesiredAccess.UsePrinter;

            var printServer = new LocalPrintServer();
            var printQueues = printServer.GetPrintQueues().ToArray();

            foreach (var printQueue in printQueues)
            {
                Log.Debug("=> {InstalledQueue}", printQueue.Name);
            }

            // Yields null when no queue matches; two queues whose names differ only in case would
            // make SingleOrDefault throw.
            var queueInfo = printQueues.SingleOrDefault(queue => StringComparer.OrdinalIgnoreCase.Equals(queue.Name, queueName));

            return queueInfo == null
                ? null
                : new PrintQueue(printServer, queueInfo.Name, access);
        }

        public static XmlDocument ToXml(this PrintTicket printTicket)
        {
            var xmlDocument = new XmlDocument();

            xmlDocument.Load(printTicket.GetXmlStream());

            return xmlDocument;
        }

        public static PrintTicket? ToPrintTicket(this XmlDocument xmlDocument)
        {
            using var memoryStream = new MemoryStream();

            xmlDocument.Save(memoryStream);
            memoryStream.Flush();
            // Save leaves the stream at its end, so it is rewound for the PrintTicket constructor
            // to read the document from the start.
            memoryStream.Position = 0;

            return new PrintTicket(memoryStream);
        }
    }
}
