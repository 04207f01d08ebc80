/*
 * Assembles the IPP attribute collection sent with a print job. It starts with two operation
 * attributes that describe the document, then adds the job-template attributes an IppPrintTicket
 * derives from its print ticket, then any custom attributes carried by the ticket. The job's page
 * description language is mapped to a MIME type for document-format.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Evritro.CoreLibrary;
using Evritro.CoreLibrary.Extensions;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Value;


namespace FendeNor.Library.Helpers.PrintTicket
{
    public class Attributes
    {
        public static IppAttributeCollection GetJobAttributes(IppPrintTicket ticket, string documentName, string jobPdl = null)
        {
            string mimeType = GetMimeType(jobPdl);

            var newCollection = new IppAttributeCollection
            {
                new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.MimeMediaType, "document-format", mimeType),
                new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.NameWithoutLanguage, "job-name", documentName)
            };

            // Job-template attributes are added in this fixed order. Getters that find no matching
            // ticket setting return null and are dropped here, but MediaCol never returns null, so
            // media-col is always added.
            foreach (var attribute in new[]
                     {
                         ticket.CopyCount,
                         ticket.Duplexing,
                         ticket.OutputColor,
                         ticket.Collate,
                         ticket.MultipleDocumentHandling,
                         ticket.MediaCol,
                         ticket.PageResolution,
                         ticket.OutputBin,
                         ticket.OutputQuality,
                         ticket.PageOrientation,
                         ticket.PageOrder,
                         ticket.Finishing,
                         ticket.PagesPerSheet,
                         ticket.PagesPerSheetDirection
                     }.Where(a => a != null))
            {
                newCollection.Add(attribute);
            }

            var customAttributes = ticket.CustomAttributes;
            if (customAttributes != null)
            {
                newCollection.Add(customAttributes);
            }

            return newCollection;
        }

        private static string GetMimeType(string jobPdl)
        {
            // A null PDL falls back to PDF, and matching ignores case, so "xps" gives
            // application/oxps; any unlisted PDL becomes application/octet-stream.
            switch ((jobPdl ?? "PDF").ToUpper())
            {
                case "PDF":
                    return "application/pdf";
                case "URF":
                    return "image/urf";
                case "XPS":
                    return "application/oxps";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
