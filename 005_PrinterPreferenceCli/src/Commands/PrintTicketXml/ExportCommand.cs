/*
 * Writes the queue's current print ticket out as XML, to standard output or to a named file, once
 * the base queue command has succeeded.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Printing;
using System.Text;
using System.Xml;
using JetBrains.Annotations;
using Spectre.Console.Cli;
using Serilog;

namespace PrinterPreferenceCli.Commands.PrintTicketXml
{
    [UsedImplicitly]
    public sealed class ExportCommand : QueueCommand<ExportCommand.Settings>
    {
        public sealed class Settings : QueueCommandSettings
        {
            [CommandOption("-f|--file"), UsedImplicitly, Description("Save print ticket XML to file")]
            public string File { get; set; }
        }
        
        public override int Execute(CommandContext context, Settings settings)
        {
            var parentValue = base.Execute(context, settings);
            if (parentValue != 0)
                return parentValue;

            var printTicketXml = PrinterUtils.ToXml(PrintTicket);
            
            void WriteXml(Stream stream)
            {
                // Writes UTF-8 without a byte-order mark, indented. Disposing the writer also
                // closes the stream it was given.
                using var textWriter = new XmlTextWriter(stream, new UTF8Encoding(false)) {Formatting = Formatting.Indented};
                printTicketXml.Save(textWriter);
            }

            // An empty name, or :stdout: in any letter case, selects standard output. Any other
            // name is created, or overwritten, by File.Create.
            if (string.IsNullOrWhiteSpace(settings.File) || StringComparer.OrdinalIgnoreCase.Equals(":stdout:", settings.File))
            {
                WriteXml(Console.OpenStandardOutput());
            }
            else
            {
                Log.Information("Save print ticket to {File}", settings.File);
                using var fileStream = File.Create(settings.File);
                WriteXml(fileStream);
            }
            return 0;
        }
    }
}
