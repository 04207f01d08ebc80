using System;
using System.Xml;

namespace FendeNor.Library.Helpers.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Swaps an IPP scheme for its HTTP one and back: ipp and http, ipps and https. Other
        /// addresses are returned unchanged.
        /// </summary>
        public static string ChangeScheme(this string uri)
        {
            foreach (var (from, to) in new[] { ("ipps", "https"), ("ipp", "http"), ("https", "ipps"), ("http", "ipp") })
            {
                if (uri.StartsWith(from + "://", StringComparison.OrdinalIgnoreCase))
                    return to + uri.Substring(from.Length);
            }
            return uri;
        }

        /// <summary>
        /// Drops a leading "prefix:" when the prefix is declared in the namespace manager; a URL
        /// (text after the colon starting with "//") keeps its scheme.
        /// </summary>
        public static string RemoveNamespacePrefix(this string value, XmlNamespaceManager namespaceManager)
        {
            var colon = value?.IndexOf(':') ?? -1;
            if (colon <= 0 || value.Substring(colon + 1).StartsWith("//") || namespaceManager.LookupNamespace(value.Substring(0, colon)) == null)
                return value;
            return value.Substring(colon + 1);
        }
    }
}
