/*
 * Turns a print capabilities XML document into feature and option objects, and converts between
 * prefixed names and namespace-qualified names. PrintCapabilities reads the root's namespace
 * declarations once. Each GetPrintFeature call then finds a Feature element by name, reads its
 * display name and builds one FeatureOption per Option child, resolving option names through those
 * root prefixes. PrintSchema holds the schema namespaces, the element names and the two fixed
 * prefix maps. XElementExtensions supplies the name-attribute lookup used for features and
 * display-name properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using ElteLix.SecurePullPrint.Core;

namespace SecurePullPrint.Service.Windows.IppPrintPreference
{
    
    /// <summary>
    /// Wraps one capabilities document. The prefix map built here is reused by every option-name
    /// lookup, so prefixes declared only on nested elements are unknown to it.
    /// </summary>
    public class PrintCapabilities
    {
        private readonly XDocument _capabilities;
        private readonly IReadOnlyDictionary<string, XNamespace> _aliasToNamespaceMap;

        public PrintCapabilities(XDocument capabilities)
        {
            _capabilities = capabilities ?? throw new ArgumentNullException(nameof(capabilities));
            // Passing true makes namespace-reading errors get logged instead of thrown, so
            // construction still succeeds with whatever part of the map was built.
            _aliasToNamespaceMap = PrintSchema.GetRootNamespaces(capabilities, true);
        }

        public PrintFeature GetPrintFeature(XName featureName)
        {
            // Returns null when no Feature's name attribute ends with the requested local name;
            // the namespace of featureName is not compared.
            var feature = _capabilities.Root.FindNamedElement(PrintSchema.PsfFeature, featureName);
            if (feature == null) return null;

            var displayName = feature.FindNamedElement(PrintSchema.PsfProperty, PrintSchema.PskDisplayName)?.Element(PrintSchema.PsfValue)?.Value;
            // ToList runs the lazy option query once, so the feature keeps a fixed snapshot of its
            // options.
            var options = GetFeatureOptions(feature).ToList();
            return new PrintFeature(featureName, displayName, options);
        }

        private IEnumerable<FeatureOption> GetFeatureOptions(XElement feature)
        {
            // An Option with no name attribute still gets an entry, with a null Name.
            var options = from o in feature.Elements(PrintSchema.PsfOption)
                                       let optionName = GetOptionName(o)
                                       let displayName = GetOptionDisplayName(o)
                                       select new FeatureOption(optionName, displayName);

            return options;
        }

        private XName GetOptionName(XElement optionNode)
        {
            // A missing or empty name attribute gives a null name. Prefixes not declared on
            // the root fall back to the bare local name instead of throwing.
            var qName = optionNode.Attribute(XName.Get("name"))?.Value;
            if (string.IsNullOrEmpty(qName)) return null;
            var optionName = PrintSchema.QNameToXName(qName, ignoreMappingError: true, _aliasToNamespaceMap);
            return optionName;
        }

        private static string GetOptionDisplayName(XElement optionNode)
        {
            // Uses the same suffix match as features, so the property's prefix is not checked.
            var displayName = optionNode.FindNamedElement(PrintSchema.PsfProperty, PrintSchema.PskDisplayName)?.Element(PrintSchema.PsfValue)?.Value;
            return displayName;
        }


    }

    public class PrintFeature
    {
        public PrintFeature(XName name, string displayName, IReadOnlyCollection<FeatureOption> options)
        {
            Name = name;
            DisplayName = displayName;
            Options = options;
        }

        public XName Name { get; }
        public string DisplayName { get; }
        public IReadOnlyCollection<FeatureOption> Options { get; }

        public override string ToString()
        {
            return $"{Name.LocalName} {DisplayName} Options:{Options.Count}";
        }

        /// <summary>
        /// Compares whole XName values, namespace included. An option whose prefix could not be
        /// resolved fell back to a bare local name, so it does not match the same name asked for in
        /// a namespace.
        /// </summary>
        public bool IsOptionSupported(XName optionName)
        {
            return Options.Any(x => x.Name == optionName);
        }
    }

    public class FeatureOption
    {
        public FeatureOption(XName name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public XName Name { get; }
        public string DisplayName { get; }

        public override string ToString()
        {
            return Name?.LocalName + " " + DisplayName;
        }
    }

    public static class XElementExtensions
    {
        public static XElement FindNamedElement(this XElement parent, XName tag, XName nameValue)
        {
            // Matches on the end of the raw name attribute. A nameValue of Psk+"DisplayName"
            // matches name="psk:DisplayName" and any other value ending in "DisplayName", whatever
            // its prefix.
            var nameValueLocalName = nameValue.LocalName;
            if (parent == null) return null;
            return parent.Elements(tag)
                .FirstOrDefault(x => x.Attribute(XName.Get("name"))?.Value.EndsWith(nameValueLocalName) ?? false);
        }
    }

    public static class PrintSchema
    {
        public static readonly XNamespace Psf = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";
        public static readonly XNamespace Psk = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords";
        public static readonly XNamespace Ipp = "http://schemas.microsoft.com/windows/2018/04/printing/printschemakeywords/Ipp";
        public static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";
        public static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        public static readonly XName PsfFeature = Psf + "Feature";
        public static readonly XName PsfProperty = Psf + "Property";
        public static readonly XName PsfOption = Psf + "Option";
        public static readonly XName PsfValue = Psf + "Value";

        public static readonly XName PskDisplayName = Psk + "DisplayName";

        private static readonly char[] SeparatorColon = new char[] { ':' };

        /// <summary>
        /// Keys become "psf", "psk", "ipp", "xsd" and "xsi". AliasToNamespaceMap below holds the
        /// same pairs the other way round, and the two must be kept in step.
        /// </summary>
        public static readonly IReadOnlyDictionary<XNamespace, string> NamespaceToAliasMap = new Dictionary<XNamespace, string>
        {
            { Psf, nameof(Psf).ToLower() },
            { Psk, nameof(Psk).ToLower() },
            { Ipp, nameof(Ipp).ToLower() },
            { Xsd, nameof(Xsd).ToLower() },
            { Xsi, nameof(Xsi).ToLower() }
        };

        public static readonly IReadOnlyDictionary<string, XNamespace> AliasToNamespaceMap = new Dictionary<string, XNamespace>
        {
            { nameof(Psf).ToLower(), Psf },
            { nameof(Psk).ToLower(), Psk },
            { nameof(Ipp).ToLower(), Ipp },
            { nameof(Xsd).ToLower(), Xsd },
            { nameof(Xsi).ToLower(), Xsi }
        };

        public static string XNameToQName(XName name, bool ignoreMappingError, IReadOnlyDictionary<XNamespace, string> customMapper = null)
        {
            // Example: with the default map, Psk+"DisplayName" gives "psk:DisplayName".
            if ((customMapper ?? NamespaceToAliasMap).TryGetValue(name.Namespace, out var prefix))
            {
                return prefix + ":" + name.LocalName;
            }

            // When the namespace has no prefix, only the local name is returned and the namespace
            // is lost.
            if (ignoreMappingError)
            {
                return name.LocalName;
            }

            throw new InvalidOperationException($"Namespace alias not found for '{name}'");
        }

        public static XName QNameToXName(string qName, bool ignoreMappingError, IReadOnlyDictionary<string, XNamespace> customMapper = null)
        {
            var aliasToNamespaceMap = customMapper ?? AliasToNamespaceMap;
            // Splits on the first colon only. A string with no colon yields a single part, which
            // makes the prefix test below fail.
            var parts = qName.Split(SeparatorColon, 2);

            // Example: with the default map, "psk:A4" gives Psk+"A4". With ignoreMappingError,
            // "A4" or "xx:A4" gives a bare "A4" in no namespace.
            if (parts.Length == 2 && aliasToNamespaceMap.TryGetValue(parts[0], out var result)) 
            {
                return result + parts[1];
            }

            if (ignoreMappingError)
            {
                return parts.Last();
            }

            throw new InvalidOperationException("Invalid or unsupported input '" + qName + "'");
        }
        
        /// <summary>
        /// Collects prefix-to-namespace declarations from the root element only; declarations on
        /// child elements are not read.
        /// </summary>
        public static IReadOnlyDictionary<string, XNamespace> GetRootNamespaces(XDocument doc, bool noThrow)
        {
            var ns = new Dictionary<string, XNamespace>();
            var root = doc.Root;

            if (root == null) return ns;
            
            try
            {
                foreach (var attribute in root.Attributes().Where(x => x.IsNamespaceDeclaration))
                {
                    // A default declaration (xmlns="...") has its attribute name in no namespace,
                    // so it is stored under the empty-string key; xmlns:psk="..." is stored under
                    // "psk".
                    var prefix = attribute.Name.Namespace == XNamespace.None ? string.Empty : attribute.Name.LocalName;
                    var namespaceName = XNamespace.Get(attribute.Value);
                    // Indexer assignment lets a repeated prefix overwrite the earlier entry
                    // instead of throwing.
                    ns[prefix] = namespaceName;
                }
            }
            catch (Exception e) when (noThrow)
            {
                // The filter catches only when noThrow is true; otherwise the exception
                // propagates. Entries added before the failure are kept and returned.
                Logger.LogError($"[PrintSchema.GetRootNamespaces] Ignore exception: '{e.Message}'");
            }
            
            return ns;
        }
    }
}
