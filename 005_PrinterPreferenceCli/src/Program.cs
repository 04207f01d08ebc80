/*
 * Sets up logging and the command line, then runs the command chosen by the arguments and returns
 * its exit code. The logger's threshold follows the interceptor's level switch, so the --log-level
 * option governs every sink. Ticket commands sit under an "xml" branch and are invoked as "xml
 * export", "xml import" and so on, next to two top-level commands.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PrinterPreferenceCli.Commands;
using PrinterPreferenceCli.Commands.PrintTicket;
using PrinterPreferenceCli.Commands.PrintTicketXml;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.SpectreConsole;
using Spectre.Console.Cli;

namespace PrinterPreferenceCli
{
    internal class Program
    {
        private static Task<int> Main(string[] args)
        {
            // Both sinks accept Debug and above, so the switch alone filters events; it starts at
            // Information until a command's settings change it.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(CommonCommandInterceptor.LogLevel)
                .WriteTo.SpectreConsole("[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}", LogEventLevel.Debug)
                .WriteTo.Debug(LogEventLevel.Debug, "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .CreateLogger();

            // The raw arguments are scanned for --help without regard to case, and the banner is
            // then drawn even if --no-banner is also given.
            if (args.Contains("--help", StringComparer.OrdinalIgnoreCase))
            {
                CommonCommandInterceptor.Banner(true);
            }

            var app = new CommandApp();

            app.Configure(
                configurator =>
                {
                    configurator.SetInterceptor(new CommonCommandInterceptor());

                    configurator.AddBranch(
                        "xml",
                        ticket =>
                        {
                            ticket.AddCommand<ExportCommand>("export");
                            ticket.AddCommand<ImportCommand>("import");
                            ticket.AddCommand<SelectCommand>("select");
                            ticket.AddCommand<UpdateCommand>("update");
                        });

                    configurator.AddCommand<PreferencesCommand>("preferences");
                    configurator.AddCommand<FendeNorPreferencesCommand>("fendenor");
                });

            return app.RunAsync(args);
        }
    }
}
