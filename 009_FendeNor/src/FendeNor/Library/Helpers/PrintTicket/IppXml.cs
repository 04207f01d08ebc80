/*
 * Base for readers that query an XML print ticket through XPath. A subclass supplies
 * CreateNavigator, and every query starts from a fresh navigator. A single namespace manager
 * resolves prefixes for all queries; it is built from the whole document on first use and then
 * cached. Helpers read a named feature's chosen option, collect custom-namespace features as
 * IppAttributeProperty objects, and hyphenate names for IPP keywords.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using FendeNor.Library.Helpers.Extensions;
using Microsoft.Extensions.Logging;
using Evritro.Printing.Ipp;

namespace FendeNor.Library.Helpers.PrintTicket
{
    public abstract class IppXml
    {
        protected IppXml(ILogger logger)
        {
            Logger = logger;
        }

        protected ILogger Logger { get; }

        private XmlNamespaceManager _xmlNamespaceManager;

        /// <summary>
        /// Built lazily by walking every element and registering each prefix in scope; after the
        /// first build it is cached, so later changes to the document do not update it.
        /// </summary>
        private XmlNamespaceManager XmlNamespaceManager
        {
            get
            {
                if (_xmlNamespaceManager != null) return _xmlNamespaceManager;

                var nav = CreateNavigator();
                _xmlNamespaceManager = new XmlNamespaceManager(nav.NameTable);
                var namespaceDictionaries = new List<IDictionary<string, string>>();

                while (nav.MoveToFollowing(XPathNodeType.Element))
                {
                    namespaceDictionaries.Add(nav.GetNamespacesInScope(XmlNamespaceScope.All));
                }

                // When one prefix is bound to different URIs in different places, the URI seen
                // first in document order wins.
                var uniqueNamespaces = namespaceDictionaries
                    .SelectMany(dict => dict)
                    .ToLookup(pair => pair.Key, pair => pair.Value)
                    .ToDictionary(group => group.Key, group => group.First());

                foreach (var prefix in uniqueNamespaces.Keys)
                {
                    _xmlNamespaceManager.AddNamespace(prefix, uniqueNamespaces[prefix]);
                }

                return _xmlNamespaceManager;
            }
        }

        protected abstract XPathNavigator CreateNavigator();

        /// <summary>
        /// Takes the first /PrintTicket/Feature element and collects every descendant Feature
        /// element in customNameSpaceUri. Elements with an empty or missing group attribute are
        /// skipped, and the other attribute values have their prefixes removed before the tag names
        /// are mapped to IppAttributeTag.
        /// </summary>
        protected IEnumerable<IppAttributeProperty> GetCustomIppFeature(string customNameSpaceUri)
        {
            var mainNavigator = CreateNavigator();
            mainNavigator.MoveToRoot();
            var selectMainfeatureIterator = mainNavigator.Select("/PrintTicket/Feature", XmlNamespaceManager);
            selectMainfeatureIterator.MoveNext();

            var navCurrent = selectMainfeatureIterator.Current;
            var selectFeatureIterator = navCurrent.SelectDescendants("Feature", customNameSpaceUri, false);

            var customFeatures = new List<IppAttributeProperty>();
            while (selectFeatureIterator.MoveNext())
            {
                var currentNavigator = selectFeatureIterator.Current;
                string group = currentNavigator.GetAttribute("group", "").RemoveNamespacePrefix(XmlNamespaceManager);
                if (string.IsNullOrEmpty(group))
                {
                    continue;
                }

                var ippGroup = EnumHelper<IppAttributeTag>.GetValueFromName(group.Trim());
                string ippName = currentNavigator.GetAttribute("name", "").RemoveNamespacePrefix(XmlNamespaceManager);
                var ippType = EnumHelper<IppAttributeTag>.GetValueFromName(currentNavigator.GetAttribute("type", "")
                    .RemoveNamespacePrefix(XmlNamespaceManager));
                string ippValue = currentNavigator.GetAttribute("value", "").RemoveNamespacePrefix(XmlNamespaceManager);
                customFeatures.Add(new IppAttributeProperty(ippGroup, ippType, ippName, ippValue));
            }

            return customFeatures;
        }

        /// <summary>
        /// TwoSidedShortEdge becomes two-sided-short-edge; the lookbehind keeps a leading capital
        /// from getting a hyphen.
        /// </summary>
        protected static string SplitCamelCase(string input) =>
            Regex.Replace(input, "(?<=.)([A-Z])", "-$0", RegexOptions.Compiled).ToLower().Trim();

        /// <summary>
        /// Finds the first psf Feature whose name, after its prefix, equals featureName, and
        /// returns the name of its first Option converted to T. A missing feature or option gives
        /// default(T).
        /// </summary>
        protected T GetFeatureOption<T>(string featureName)
        {
            string xpath = "//psf:Feature[substring-after(@name,':')='" + featureName + "']/psf:Option/@name";
            string value = CreateNavigator().SelectSingleNode(xpath, XmlNamespaceManager)?.Value;

            if (value == null)
            {
                return default(T);
            }

            // The prefix is stripped and underscores are turned into hyphens only when the value
            // starts with a registered prefix; otherwise the value is kept as it is.
            string prefixToRemove = XmlNamespaceManager.GetNamespacesInScope(XmlNamespaceScope.All)?.Keys.FirstOrDefault(f => value.StartsWith(f));
            if (prefixToRemove != null)
            {
                value = value.Replace(prefixToRemove + ":", "").Replace("_", "-");
            }

            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
