/*
 * Prints the inner XML of every node that an XPath expression selects from the queue's print
 * ticket, one node per line. Prefixes in the expression resolve through a namespace manager built
 * from the namespaces in scope on every element of the ticket, so the ticket's own prefixes can be
 * used.
 */
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Xml;
using System.Xml.XPath;
using JetBrains.Annotations;
using Spectre.Console;
using Spectre.Console.Cli;

namespace PrinterPreferenceCli.Commands.PrintTicketXml
{
    [UsedImplicitly]
    public class SelectCommand : QueueCommand<SelectCommand.Settings>
    {
        public sealed class Settings : QueueCommandSettings
        {
            [CommandOption("--xpath"), UsedImplicitly]
            public string Expression { get; set; }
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
                AnsiConsole.WriteLine(node.InnerXml);
            }
            return 0;
        }
        
        /// <summary>
        /// Walks every element in document order and collects the namespaces in scope at each one.
        /// Where a prefix is bound to different URIs, group.First() keeps the first binding met, so
        /// an outer ns binding wins over a later one. The empty prefix may be registered too, but
        /// XPath still treats unprefixed names as being in no namespace.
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
