/*
 * Converts between a System.Printing PrintTicket and its XML form, so XML documents built
 * elsewhere can become tickets. ToPrintTicket rewinds the memory stream so the ticket constructor
 * reads the saved XML from its start.
 */
using System.IO;
using System.Printing;
using System.Xml.Linq;

namespace SecurePullPrint.Service.Windows.IppPrintPreference
{
    internal static class PrintTicketExtensions
    {
        public static XDocument ToXml(this PrintTicket printTicket) => XDocument.Load(printTicket.GetXmlStream());

        public static PrintTicket ToPrintTicket(this XDocument xmlDocument)
        {
            using (var stream = new MemoryStream())
            {
                xmlDocument.Save(stream);
                stream.Flush();
                stream.Position = 0;
                return new PrintTicket(stream);
            }
        }
    }
}
