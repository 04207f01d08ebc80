using System.IO;
using PrinterPreferenceCli.Commands;
using Serilog.Events;
using Spectre.Console;
using Xunit;

namespace PrinterPreferenceCli.Tests
{
    public class BannerTests
    {
        private static StringWriter CaptureConsole()
        {
            var writer = new StringWriter();
            AnsiConsole.Console = AnsiConsole.Create(new AnsiConsoleSettings
            {
                Ansi = AnsiSupport.No, ColorSystem = ColorSystemSupport.NoColors, Out = new AnsiConsoleOutput(writer),
            });
            return writer;
        }

        [Fact]
        public void Help_banner_is_drawn_with_the_embedded_small_font()
        {
            var output = CaptureConsole();

            CommonCommandInterceptor.Banner(true);

            // Rows of "P" and "e" in the FIGlet "small" font.
            Assert.Contains("| _ \\", output.ToString());
            Assert.Contains("\\___|", output.ToString());
        }

        [Fact]
        public void Interceptor_applies_the_log_level_and_skips_the_banner_when_asked()
        {
            var output = CaptureConsole();

            new CommonCommandInterceptor().Intercept(null, new CommonSettings { LogLevel = LogEventLevel.Warning, NoBanner = true });

            Assert.Equal(LogEventLevel.Warning, CommonCommandInterceptor.LogLevel.MinimumLevel);
            Assert.Equal("", output.ToString());
        }
    }
}
