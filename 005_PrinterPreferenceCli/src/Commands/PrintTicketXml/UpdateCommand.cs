/*
 * Sets the inner XML of every node that an XPath expression selects in the queue's print ticket to
 * a given value. It then converts the edited XML back into a print ticket and commits it. Prefixes
 * resolve through a namespace manager built from all namespaces in scope across the ticket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Xml;
using System.Xml.XPath;
using JetBrains.Annotations;
using Spectre.Console.Cli;

namespace PrinterPreferenceCli.Commands.PrintTicketXml
{
    [UsedImplicitly]
    public class UpdateCommand : QueueCommand<UpdateCommand.Settings>
    {
        public sealed class Settings : QueueCommandSettings
        {
            [CommandOption("--xpath"), UsedImplicitly]
            public string Expression { get; set; }

            [CommandOption("--value"), UsedImplicitly]
            public string Value { get; set; }
        }

        public override Spectre.Console.ValidationResult Validate([NotNull] CommandContext context, [NotNull] Settings settings)
        {
            // Only a null value is rejected. An empty string is allowed and empties every matched
            // node.
            if (settings.Value is null)
            {
                return Spectre.Console.ValidationResult.Error($"Value required");
            }

            return base.Validate(context, settings);
        }

        public override int Execute(CommandContext context, Settings settings)
        {
            var parentValue = base.Execute(context, settings);
            if (parentValue != 0)
                return parentValue;
            
            var printTicketXml = PrinterUtils.ToXml(PrintTicket);
            var xPathNavigator = printTicketXml.CreateNavigator();
            var xmlNodes = printTicketXml.SelectNodes(settings.Expression, XmlNamespaceManager(xPathNavigator));
            if (xmlNodes is null)
                return 0;
            foreach (var item in xmlNodes)
            {
                var node = (XmlNode) item;
                // Nodes that already hold the value are skipped, so ChangesMade is set only by a
                // real change.
                if (node.InnerXml == settings.Value)
                    continue;
                // The value is parsed as markup, so <x/> becomes a child element and text with an
                // unescaped < makes the assignment throw.
                node.InnerXml = settings.Value;
                ChangesMade = true;
            }
            // Commit runs whether or not any node changed. A null result from SelectNodes returns
            // 0 without committing.
            return Commit(PrinterUtils.ToPrintTicket(printTicketXml!), settings);
        }
        
        /// <summary>
        /// For each prefix, keeps the first URI seen in document order.
        /// </summary>
        XmlNamespaceManager XmlNamespaceManager(XPathNavigator xPathNavigator)
        {
            var xmlNamespaceManager = new XmlNamespaceManager(xPathNavigator.NameTable);
            var namespacesInScopeList = new List<IDictionary<string,string>>();
            while (xPathNavigator.MoveToFollowing(XPathNodeType.Element) == true)
            {
                namespacesInScopeList.Add( xPathNavigator.GetNamespacesInScope( XmlNamespaceScope.All) );
            }
            var customNamespaceDictionary =
                namespacesInScopeList.SelectMany(dict=>dict)
                    .ToLookup(pair=>pair.Key, pair=>pair.Value) 
                    .ToDictionary(group=>group.Key, group=>group.First());
            foreach (var prefix in customNamespaceDictionary.Keys)
            {
                xmlNamespaceManager.AddNamespace(prefix, customNamespaceDictionary[prefix]);
            }
            return xmlNamespaceManager;
        }
    }
}
