// Stand-in for the maker's IPP library: typed reads of printer attributes; null when the printer did not report one.
using System;
using System.Collections.Generic;
using System.Linq;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Value;
using Evritro.Printing.Ipp.Standard.PrinterStatus;

namespace Evritro.Printing.Ipp.Standard.PrinterDescription
{
    public static class PrinterDescriptionExtensions
    {
        /// <summary>Empty (not null) when the printer did not report "operations-supported".</summary>
        public static OperationsSupported GetOperationsSupported(this IppAttributeCollection attributes) =>
            new OperationsSupported((Values(attributes, "operations-supported") ?? Enumerable.Empty<IppAttributeValue>())
                .OfType<Integer>().Select(v => (IppOperation)v.Value).ToArray());

        public static VersionsSupported GetVersionsSupported(this IppAttributeCollection attributes)
        {
            var values = Strings(attributes, "ipp-versions-supported");
            return values == null ? null : new VersionsSupported(values.Select(v => Version.TryParse(v, out var version) ? version : null).Where(v => v != null).ToList());
        }

        public static UriAuthenticationSupported GetUriAuthenticationSupported(this IppAttributeCollection attributes)
        {
            var values = Strings(attributes, "uri-authentication-supported");
            return values == null ? null : new UriAuthenticationSupported(values);
        }

        public static PrinterUriSupported GetPrinterUriSupported(this IppAttributeCollection attributes)
        {
            var values = Strings(attributes, "printer-uri-supported");
            return values == null ? null : new PrinterUriSupported(values.Select(v => new Uri(v)).ToArray());
        }

        public static JobCreationAttributesSupported GetJobCreationAttributesSupported(this IppAttributeCollection attributes) =>
            (JobCreationAttributesSupported)Strings(attributes, "job-creation-attributes-supported");

        public static DocumentCreationAttributesSupported GetDocumentCreationAttributesSupported(this IppAttributeCollection attributes) =>
            (DocumentCreationAttributesSupported)Strings(attributes, "document-creation-attributes-supported");

        private static IEnumerable<IppAttributeValue> Values(IppAttributeCollection attributes, string name) =>
            attributes?.FirstOrDefault(a => a.Name == name)?.Values;

        private static string[] Strings(IppAttributeCollection attributes, string name) =>
            Values(attributes, name)?.Where(v => v is not OctetString).Select(v => v.ToString()).ToArray();
    }
}
