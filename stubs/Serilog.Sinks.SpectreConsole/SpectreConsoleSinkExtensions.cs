// Stand-in for the Serilog.Sinks.SpectreConsole package (not served): hands on to the served Serilog.Sinks.Console.
using Serilog.Configuration;
using Serilog.Events;

namespace Serilog.Sinks.SpectreConsole
{
    public static class SpectreConsoleSinkExtensions
    {
        public static LoggerConfiguration SpectreConsole(
            this LoggerSinkConfiguration loggerSinkConfiguration,
            string outputTemplate,
            LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum)
        {
            return loggerSinkConfiguration.Console(restrictedToMinimumLevel, outputTemplate);
        }
    }
}
