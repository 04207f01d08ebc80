/*
 * Declares the options every command shares: --no-banner hides the banner, and --log-level sets
 * the logging threshold, which is Error unless given.
 */
using System.ComponentModel;
using Serilog.Events;
using Spectre.Console.Cli;

namespace PrinterPreferenceCli.Commands
{
    public class CommonSettings : CommandSettings
    {
        [CommandOption("--no-banner")]
        [DefaultValue(false)]
        public bool NoBanner { get; set; }

        [CommandOption("--log-level")]
        [Description("Minimum level for logging")]
        [DefaultValue(LogEventLevel.Error)]
        public LogEventLevel LogLevel { get; set; }
    }
}
