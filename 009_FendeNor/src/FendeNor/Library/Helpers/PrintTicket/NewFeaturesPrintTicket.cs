/*
 * Loads a print ticket from raw XML bytes and exposes the custom IPP features found in its private
 * namespace, both as IppAttributeProperty objects and as extra XML appended to the ticket.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Linq;
using FendeNor.Library.Helpers.Extensions;

namespace FendeNor.Library.Helpers.PrintTicket
{
    public class NewFeaturesPrintTicket : IppXml
    {
        public NewFeaturesPrintTicket(byte[] xml, ILogger logger) : base(logger)
        {
            PrivateNamespace = "http://schemas.vendor.example/ipp/2019/07/printing";

            // With XmlResolver set to null, no external resources such as DTDs are fetched while
            // loading.
            XmlDocument = new XmlDocument { XmlResolver = null };
            XmlDocument.Load(new MemoryStream(xml));
        }

        private XmlDocument XmlDocument { get; }

        protected override XPathNavigator CreateNavigator()
        {
            return XmlDocument.CreateNavigator();
        }

        protected IEnumerable<IppAttributeProperty> CustomAttributeProperties => GetCustomIppFeature(PrivateNamespace);

        private string PrivateNamespace { get; }

        /// <summary>
        /// Appends the XML form of each custom property to the root element of the loaded document
        /// itself. It then saves the document to a new stream, rewound to position 0 so the caller
        /// reads it from the start.
        /// </summary>
        public virtual MemoryStream GetXmlStream()
        {
            var xmlStrings = CustomAttributeProperties.Select(ippAttributeProperty => ippAttributeProperty.ToXml(PrivateNamespace)).ToList();

            foreach (string s in xmlStrings)
            {
                if (XmlDocument.DocumentElement != null)
                {
                    XmlDocument.DocumentElement.InnerXml += s;
                }
            }

            var memoryStream = new MemoryStream();
            XmlDocument.Save(memoryStream);
            memoryStream.Flush();
            memoryStream.Position = 0;

            return memoryStream;
        }
    }
}
