using System;
using System.Collections.Generic;

namespace ScoutPrintSupportApp.Models
{
    public static class Namespaces
    {
        public const string Ipp = "http://schemas.microsoft.com/windows/2018/04/printing/printschemakeywords/Ipp";
        public const string Psk = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords";
        public const string Psk11 = "http://schemas.microsoft.com/windows/2013/05/printing/printschemakeywordsv11";
        public const string Psk12 = "http://schemas.microsoft.com/windows/2013/12/printing/printschemakeywordsv12";
        public const string Psf = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";
        public const string Psf2 = "http://schemas.microsoft.com/windows/2013/12/printing/printschemaframework2";

        // Build a map of known namespaces.
        public static readonly IReadOnlyDictionary<string, string> KnownNameSpaces = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Ipp", Ipp },
            { "Psk", Psk },
            { "Psk11", Psk11 },
            { "Psk12", Psk12 },
            { "Psf", Psf },
            { "Psf2", Psf2 },
        };

        /// <summary>
        /// Splits at the last colon: "psk:Color" gives ("Color", the Psk namespace URI). With no
        /// colon, colonIndex is -1, so the whole string is the name and the namespace is null.
        /// </summary>
        public static (string, string) Resolve(string qualifiedName)
        {
            // this function splits a printFeatureOption into its qualified name and
            // namespace value, if avaliable
            int colonIndex = qualifiedName.LastIndexOf(':');
            var namespaceAlias = colonIndex < 0 ? null : qualifiedName.Substring(0, colonIndex); // get namespace alias
            var namespaceString = TryAliasMap(namespaceAlias); // get actual namespace, if in the map
            qualifiedName = qualifiedName.Substring(colonIndex + 1); // get the name without the alias

            return (qualifiedName, namespaceString);
        }

        /// <summary>
        /// An alias not in the map is returned unchanged, so an unknown prefix still comes back as
        /// a namespace value. Null is looked up as an empty string and returns null.
        /// </summary>
        public static string TryAliasMap(string alias)
        {
            return KnownNameSpaces.TryGetValue(alias ?? string.Empty, out var result) ? result : alias; // get the namespaceString matching the alias in the map or default to alias
        }
    }
}
