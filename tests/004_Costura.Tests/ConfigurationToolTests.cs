using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FendeNor.ConfigurationTool.Tests
{
    /// <summary>
    /// Starts the tool as a user would. Each test gets its own temp folder, where the installer
    /// stand-in keeps the spooler state, so runs within a test see each other's results.
    /// </summary>
    public sealed class ConfigurationToolTests : IDisposable
    {
        private readonly string _temp = Directory.CreateTempSubdirectory("fendenor-tool-").FullName;

        public void Dispose() => Directory.Delete(_temp, true);

        [Fact]
        public void InstallsDriverAddsAndDeletesPrinters()
        {
            var driver = Directory.CreateDirectory(Path.Combine(_temp, "driver")).FullName;
            File.WriteAllText(Path.Combine(driver, "fendenor.inf"), "[Version]");

            var missing = Run("-r", Path.Combine(_temp, "nope"));
            Assert.Equal(1, missing.ExitCode);
            Assert.Contains("Could not add driver.", missing.Output);

            var noDriver = Run("-a", "-n", "Office", "-o", "ipp://printer.example/ipp/print");
            Assert.Equal(1, noDriver.ExitCode);
            Assert.Contains("Could not add printer.", noDriver.Output);

            var install = Run("-r", driver);
            Assert.Equal(0, install.ExitCode);
            Assert.Contains("Driver installed.", install.Output);

            var add = Run("-a", "-n", "Office", "-o", "ipp://printer.example/ipp/print");
            Assert.Equal(0, add.ExitCode);
            Assert.Contains("Virtual printer installed.", add.Output);
            Assert.Contains("printing to 'ipp://printer.example/ipp/print'", add.Output);
            Assert.Equal(1, Run("-a", "-n", "Office", "-o", "ipp://printer.example/ipp/print").ExitCode);

            var delete = Run("-d");
            Assert.Equal(0, delete.ExitCode);
            Assert.Contains("Office", delete.Output);
            Assert.Contains("No FendeNor printers", Run("-d").Output);
        }

        [Fact]
        public void AddWithoutOutputExitsWithOne()
        {
            var result = Run("-a", "-n", "Office");

            Assert.Equal(1, result.ExitCode);
            Assert.Contains("OutputDevice argument not supplied", result.Output);
        }

        [Fact]
        public void AddAndDeleteTogetherAreRefusedByTheParser()
        {
            var result = Run("-a", "-d");

            Assert.Equal(1, result.ExitCode);
            Assert.Contains("not compatible", result.Error);
            Assert.DoesNotContain("Virtual printer", result.Output);
            Assert.Empty(Directory.GetFiles(_temp));
        }

        private (int ExitCode, string Output, string Error) Run(params string[] args)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "FendeNor.ConfigurationTool.dll"));
            foreach (var arg in args) start.ArgumentList.Add(arg);
            foreach (var variable in new[] { "TMPDIR", "TMP", "TEMP" }) start.Environment[variable] = _temp;

            using var process = Process.Start(start)!;
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000), "the tool did not exit");
            return (process.ExitCode, output, error.Result);
        }
    }
}
