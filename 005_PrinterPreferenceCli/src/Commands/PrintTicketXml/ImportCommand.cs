/*
 * Replaces the queue's print ticket with one read from XML, taken from a file or from standard
 * input. Validate rejects a named file that does not exist, before the base checks run. Execute
 * parses the XML, converts it with PrinterUtils.ToPrintTicket, marks ChangesMade and passes the
 * ticket to Commit.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Printing;
using System.Xml;
using JetBrains.Annotations;
using Serilog;
using Spectre.Console;
using Spectre.Console.Cli;
using ValidationResult = Spectre.Console.ValidationResult;

namespace PrinterPreferenceCli.Commands.PrintTicketXml
{
    [UsedImplicitly]
    public sealed class ImportCommand : QueueCommand<ImportCommand.Settings>
    {
        public sealed class Settings : QueueCommandSettings
        {
            [CommandOption("-f|--file"), UsedImplicitly, Description("Load print ticket XML from file")]
            public string File { get; set; }
        }

        public override ValidationResult Validate(CommandContext context, Settings settings)
        {
            if (!string.IsNullOrWhiteSpace(settings.File)
                && !StringComparer.OrdinalIgnoreCase.Equals(":stdin:", settings.File)
                && !File.Exists(settings.File))
            {
                return ValidationResult.Error($"File not found - {settings.File}");
            }

            return base.Validate(context, settings);
        }

        public override int Execute(CommandContext context, Settings settings)
        {
            XmlDocument ReadXml(Stream stream)
            {
                // DTD processing is prohibited and no resolver is set, so a document carrying a
                // DOCTYPE fails to load and no external resource is fetched.
                using var xmlReader = new XmlTextReader(stream) {DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null};
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(xmlReader);
                return xmlDocument;
            }
            
            var parentValue = base.Execute(context, settings);
            if (parentValue != 0)
                return parentValue;

            System.Printing.PrintTicket printTicket;
            
            // An empty name, or :stdin: in any letter case, reads standard input. Both branches
            // mark the ticket as changed, whatever the imported content is.
            if (string.IsNullOrWhiteSpace(settings.File) || StringComparer.OrdinalIgnoreCase.Equals(":stdin:", settings.File))
            {
                printTicket = PrinterUtils.ToPrintTicket(ReadXml(Console.OpenStandardInput()));
                ChangesMade = true;
            }
            else
            {
                Log.Information("Load print ticket from {File}", settings.File);
                using var fileStream = File.OpenRead(settings.File);
                printTicket = PrinterUtils.ToPrintTicket(ReadXml(fileStream));
                ChangesMade = true;
            }
            return Commit(printTicket, settings);
        }
    }
}
