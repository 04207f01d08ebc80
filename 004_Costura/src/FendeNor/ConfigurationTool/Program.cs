/*
 * Parses command-line options into Options and runs up to three installer actions in a fixed
 * order: driver install, printer deletion, then printer creation. Each action builds its own
 * installer with Log as its message sink and returns a bool. That bool, or an early validation or
 * parse failure, sets the process exit code.
 */
using System;
using CommandLine;

using FendeNor.Install.Printer;

namespace FendeNor.ConfigurationTool
{
    class Program
    {
        /// <summary>
        /// The attributes give each option its short and long name. "driver", "add" and "delete"
        /// sit in different SetName groups, which the parser uses to keep options from different
        /// sets out of one command line. "name" has no set and may appear with any of them.
        /// </summary>
        public class Options
        {
            [Option('r', "driver", SetName = "Driver", HelpText = "Install Secure IPP driver")]
            public string InstallDriver { get; set; }

            [Option('a', "add", SetName = "Add", HelpText = "Create a Secure IPP printer")]
            public bool CreatePrinter { get; set; }

            [Option('n', "name", HelpText = "Secure IPP printer name")]
            public string Name { get; set; }

            [Option('o', "output", SetName = "Add", HelpText = "IPP Printer destination")]
            public string OutputDevice { get; set; }

            [Option('d', "delete", SetName = "Delete", HelpText = "Removes all Secure IPP printers")]
            public bool DeletePrinters { get; set; }
        }

        static void Main(string[] args)
        {
            // UTF-8 is set for both console directions so that non-ASCII text in arguments and
            // messages is carried intact.
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Console.InputEncoding = System.Text.Encoding.UTF8;

            var result = CommandLine.Parser.Default.ParseArguments<Options>(args);

            bool succeeded = true;
            Options options = null;
            // WithParsed runs only on a successful parse, so options stays null for help, version
            // or invalid arguments.
            result.WithParsed(o => options = o);

            // A failed parse exits with 1; a help or version request is no failure and exits with 0.
            if (options == null)
            {
                // The cast holds because options stays null only when parsing did not succeed, and
                // in that case ParseArguments yields a NotParsed<Options>.
                var errors = ((NotParsed<Options>)result).Errors;
                Environment.ExitCode = errors.IsHelp() || errors.IsVersion() ? 0 : 1;
                return;
            }

            if (!string.IsNullOrEmpty(options.InstallDriver))
            {
                succeeded = RunInstallDriver(options.InstallDriver);
            }
            // Each action overwrites succeeded, so the exit code reflects the last action that
            // ran.
            if (options.DeletePrinters)
            {
                succeeded = RunDeletePrinters();
            }
            if (options.CreatePrinter)
            {
                // This check applies only when -a is set. A missing or empty -o ends the run with
                // exit code 1 before creation, after any driver install or deletion requested on
                // the same line has already run.
                if (string.IsNullOrEmpty(options.OutputDevice))
                {
                    Console.WriteLine("OutputDevice argument not supplied");
                    Environment.ExitCode = 1;
                    return;
                }
                // options.Name is passed as parsed and is null when -n was omitted.
                succeeded = RunCreatePrinter(options.Name, options.OutputDevice);
            }

            Environment.ExitCode = succeeded ? 0 : 1;
        }

        /// <summary>
        /// Returns the installer's result directly and prints nothing of its own; any messages
        /// reach the console only through Log.
        /// </summary>
        private static bool RunDeletePrinters()
        {
            var installer = new FendeNorInstaller(Log);
            return installer.DeleteFendeNorPrinters();
        }

        /// <summary>
        /// Prints a one-line result message in either case and returns the installer's success flag
        /// for the exit code.
        /// </summary>
        private static bool RunInstallDriver(string driverSourceDirectory)
        {
            var installer = new FendeNorInstaller(Log);
            if (!installer.InstallFendeNorDriver(driverSourceDirectory))
            {
                Console.WriteLine("Could not add driver.");
                return false;
            }
            Console.WriteLine("Driver installed.");
            return true;
        }

        /// <summary>
        /// The printer is created on the FendeNor driver and prints to outputDevice.
        /// </summary>
        private static bool RunCreatePrinter(string name, string outputDevice)
        {
            var installer = new FendeNorInstaller(Log);
            if (!installer.AddFendeNorPrinter(name, outputDevice))
            {
                Console.WriteLine("Could not add printer.");
                return false;
            }
            Console.WriteLine("Virtual printer installed.");
            return true;
        }

        /// <summary>
        /// Handed to every installer this program builds; each message is written as one console
        /// line.
        /// </summary>
        private static void Log(string message)
        {
            Console.WriteLine(message);
        }
    }
}
