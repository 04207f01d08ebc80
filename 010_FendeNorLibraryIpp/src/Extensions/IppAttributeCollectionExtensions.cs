/*
 * Locates a printer URI among the printer's supported URIs by host alone, and reads the
 * authentication method stored at the same position, since the two supported lists are parallel as
 * in IPP.
 */
using System;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Value;
using Evritro.Printing.Ipp.Standard.PrinterDescription;
using System.Collections.Generic;
using Evritro.Printing.Ipp.Standard.PrinterStatus;

namespace FendeNor.Library.Ipp.Extensions
{
    public static  class IppAttributeCollectionExtensions
    {
        public static string GetUriAuthentication(this UriAuthenticationSupported uriAuthenticationSupported, int index)
        {
            return uriAuthenticationSupported.Supported[index];
        }

        public static int GetUriIndex(this PrinterUriSupported printerUriSupported, Uri uri)
        {
            return printerUriSupported.Supported.IndexOf(uri, new UriComparer());
        }
    }

    class UriComparer : IEqualityComparer<Uri>
    {
        public bool Equals(Uri x, Uri y)
        {
            // Null URIs give null hosts, so two nulls compare equal.
            var xHost = x?.GetComponents(UriComponents.Host, UriFormat.UriEscaped);
            var yHost = y?.GetComponents(UriComponents.Host, UriFormat.UriEscaped);
            return string.Equals(xHost, yHost, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(Uri obj)
        {
            return obj.GetHashCode();
        }
    }
}
