/*
 * Applies the shared options before a command runs. The --log-level value is pushed into a level
 * switch that the global logger reads, and a Figlet banner loaded from an embedded font resource
 * is written unless --no-banner is given.
 */
using System.IO;
using PrinterPreferenceCli.Properties;
using Serilog.Core;
using Serilog.Events;
using Spectre.Console;
using Spectre.Console.Cli;

namespace PrinterPreferenceCli.Commands
{
    public class CommonCommandInterceptor : ICommandInterceptor
    {
        /// <summary>
        /// Program binds the logger's minimum level to this switch, so setting MinimumLevel here
        /// affects every later log call.
        /// </summary>
        public static readonly LoggingLevelSwitch LogLevel = new (LogEventLevel.Information);

        public void Intercept(CommandContext context, CommandSettings settings)
        {
            if (settings is CommonSettings common)
            {
                LogLevel.MinimumLevel = common.LogLevel;

                Banner(!common.NoBanner);
            }
        }

        public static void Banner(bool banner)
        {
            if (!banner)
                return;

            using var stream = new MemoryStream(Resources.small);

            AnsiConsole.Write(new FigletText(FigletFont.Load(stream), "Printer Preferences")
                .Color(Color.Green));

            AnsiConsole.Write(new Rule().RuleStyle(Style.Parse("green")));
        }
    }
}
