/*
 * Provides a base for commands that read and write a printer queue's print ticket.
 * Spectre.Console.Cli calls Validate first, which checks administrator rights for printer-wide
 * scope and resolves the named queue into Queue. Execute then loads either the queue's default
 * ticket or the user's ticket into PrintTicket. Commit writes a ticket back only once ChangesMade
 * is set. GetPrintCapabilities reads the queue's capabilities once and caches them.
 */
using System;
using System.ComponentModel;
using System.Printing;
using System.Security.Principal;
using System.Xml;
using PrinterPreferenceCli.Properties;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Spectre.Console;
using Spectre.Console.Cli;
using ValidationResult = Spectre.Console.ValidationResult;

namespace PrinterPreferenceCli.Commands
{
    public abstract class QueueCommand<TSettings> : Command<TSettings>
        where TSettings : QueueCommandSettings
    {
        /// <summary>
        /// Commit writes nothing while this stays false, and only a derived command can set it, so
        /// a command that edits the ticket must set it before calling Commit.
        /// </summary>
        protected bool ChangesMade { get; set; }

        public override ValidationResult Validate(CommandContext context, TSettings settings)
        {
            // Printer scope changes the queue-wide default ticket, so it needs the Administrator
            // role; User scope skips this check.
            if (settings.Scope == PrinterUtils.Scope.Printer)
            {
                var identity = WindowsIdentity.GetCurrent();
                var isAdministrator = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);

                if (!isAdministrator)
                {
                    Log.Error("Administration rights required to set printer defaults!");

                    return ValidationResult.Error("Administration rights required to set printer defaults!");
                }
            }

            // Stores the resolved queue for Execute, Commit and GetPrintCapabilities. Printer
            // scope opens it with administrate access, so this runs only after the rights check
            // has passed.
            Queue = settings.Queue.VerifyQueueExists(settings.Scope);

            if (Queue == null)
            {
                Log.Error("Queue {QueueName} not found", settings.Queue);
                return ValidationResult.Error("Queue " + settings.Queue + " not found");
            }

            return base.Validate(context, settings);
        }

        public override int Execute(CommandContext context, TSettings settings)
        {
            Log.Logger.Information("Select ticket {Scope}", settings.Scope);

            // Printer scope reads the queue-wide default ticket and User scope the current user's
            // ticket, matching the property that Commit later writes for the same scope.
            PrintTicket = settings.Scope == PrinterUtils.Scope.Printer ? Queue.DefaultPrintTicket : Queue.UserPrintTicket;

            if (PrintTicket == null)
            {
                Log.Error("Failed to load PrintTicket for {QueueName}", settings.Queue);
                // A nonzero result signals failure to the command runner; 0 means PrintTicket is
                // loaded and ready to edit.
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Assigns the ticket to the property that matches the scope, then Queue.Commit saves it.
        /// Any exception, including the one from the default branch for an unknown scope, is logged
        /// and returned as 1.
        /// </summary>
        public int Commit(System.Printing.PrintTicket printTicket, TSettings settings)
        {
            if (!ChangesMade)
            {
                Log.Information("No changes detected [{Scope}]!", settings.Scope);
                return 0;
            }

            try
            {
                Log.Information("Updating print ticket [{Scope}]", settings.Scope);

                switch (settings.Scope)
                {
                    case PrinterUtils.Scope.Printer:
                        Queue.DefaultPrintTicket = printTicket;
                        break;
                    case PrinterUtils.Scope.User:
                        Queue.UserPrintTicket = printTicket;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(settings.Scope));
                }

                Queue.Commit();

                return 0;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to commit changes {QueueName}: {Message}", settings.Queue, e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Set by Validate and left null when the queue was not found, so members that run after a
        /// successful Validate can rely on it.
        /// </summary>
        protected PrintQueue? Queue { get; private set; }
        protected System.Printing.PrintTicket? PrintTicket { get; private set; }

        private XmlDocument? _printCapabilities;

        protected XmlDocument GetPrintCapabilities()
        {
            XmlDocument _GetPrintCapabilities()
            {
                var printCapabilities = new XmlDocument();
                printCapabilities.Load(Queue!.GetPrintCapabilitiesAsXml());
                return printCapabilities;
            }

            // Loads the capabilities XML on the first call and reuses it afterwards; it needs
            // Queue to have been set by Validate.
            return _printCapabilities ??= _GetPrintCapabilities();
        }
    }

    public abstract class QueueCommandSettings : CommonSettings
    {
        [CommandArgument(0, "<Queue>")]
        public string Queue { get; set; }

        [CommandOption("--scope")]
        [DefaultValue(PrinterUtils.Scope.User)]
        [Description("Settings level User (default) or Printer")]
        public PrinterUtils.Scope Scope { get; set; }

        protected QueueCommandSettings() : base()
        {
        }
    }
}
