/*
 * Entry point of a command-line tool. It reads /PipeOut and /DebugView, wraps output in an
 * AnonymousPipeWriter that falls back to the console, and dispatches one command from the
 * arguments to an AppxManager. Commands are checked in a fixed order and the first one present
 * wins, so passing several runs only the earliest. The returned ExitCode becomes the process exit
 * code and is echoed as a Result line. The exception is Ignore, which exits with 0 and no Result
 * line; any exception is reported by its message and mapped to ErrorException.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using SecurePullPrint.UserAgent.Ipc;

namespace SecurePullPrint.UserAgent
{
    internal class Program
    {
        /// <summary>
        /// Command names must match a whole argument, ignoring case, while flags and values use the
        /// prefix matching below.
        /// </summary>
        private static readonly StringComparer ComparerIgnoreCase = StringComparer.OrdinalIgnoreCase;

        [STAThread]
        public static int Main(string[] args)
        {
            // Null when the argument is absent. The writer then has no pipe and writes to
            // Console.Out instead.
            var outputPipe = GetArgumentValue("/PipeOut:", args);
            var debugView = HasArgumentFlag("/DebugView", args);
            
            // ignoreWriteError stops a broken pipe from failing the command itself; the writer is
            // disposed, and its pipe flushed, when Main returns.
            using var output = new AnonymousPipeWriter(outputPipe, Console.Out, ignoreWriteError: true, debugView: debugView);
            if (debugView)
            {
                Trace.WriteLine($"UserAgent started - OutputPipe='{outputPipe}' PipeCreated={output.PipeCreated}");
            }
            try
            {
                var exitCode = Process(args, output);
                if (exitCode == ExitCode.Ignore)
                {
                    return 0;
                }
                output.WriteLine($"Result:{exitCode}");
                return (int)exitCode;
            }
            catch (Exception ex)
            {
                // Unwraps one level of AggregateException, which the blocking .Result calls in
                // AppxManager raise, so the reported message is the underlying error.
                var exception = (ex as AggregateException)?.InnerException ?? ex;
                output.WriteLine("Exception - " + exception.Message);
                output.WriteLine("Result:" + ExitCode.ErrorException);
                return (int)ExitCode.ErrorException;
            }
        }

        private static void ShowUsage(TextWriter output)
        {
            output.WriteLine(
                "Usage:\r\n" +
                "  /InstallPsa /PackagePath:{value}\r\n" +
                "  /UninstallPsa [/PackageName:{value}] [/RemovePsaAssociation]\r\n" +
                "  /RemovePsaAssociation\r\n" +
                "  ---- Testing methods ----\r\n" +
                "  /RegisterPackageForCurrentUser /PackageFullName:{value}\r\n" +
                "  /RemovePackage /PackageFullName:{value} [/ForAllUsers]\r\n" +
                "Options:\r\n" +
                "  [/PipeOut:{pipe}]    # an optional anonymous pipe to receive output\r\n" +
                "  [/DebugView]         # also output to debug view");
        }

        /// <summary>
        /// Checks run top to bottom. For example, /UninstallPsa with /RemovePsaAssociation runs the
        /// uninstall and treats the second argument as its option.
        /// </summary>
        private static ExitCode Process(string[] args, TextWriter output)
        {
            var appxManager = new AppxManager(output);

            if (args.Contains("/InstallPsa", ComparerIgnoreCase))
            {
                var packagePath = GetArgumentValue("/PackagePath", args);
                return appxManager.InstallPsa(packagePath);
            }

            if (args.Contains("/UninstallPsa", ComparerIgnoreCase))
            {
                var packageName = GetArgumentValue("/PackageName", args);
                var removePsaAssociation = HasArgumentFlag("/RemovePsaAssociation", args);
                return appxManager.UninstallPsa(packageName, removePsaAssociation);
            }

            if (args.Contains("/RemovePsaAssociation", ComparerIgnoreCase))
            {
                return appxManager.RemovePsaAssociation();
            }

            if (args.Contains("/RegisterPackageForCurrentUser", ComparerIgnoreCase))
            {
                var packageFullName = GetArgumentValue("/PackageFullName", args);
                return appxManager.RegisterPackageForCurrentUser(packageFullName);
            }

            if (args.Contains("/RemovePackage", ComparerIgnoreCase))
            {
                var packageFullName = GetArgumentValue("/PackageFullName", args);
                var forAllUsers = HasArgumentFlag("/ForAllUsers", args);
                return appxManager.RemovePackage(packageFullName, forAllUsers);
            } 
            // Writes the current UI culture's IETF tag to a named pipe client and returns Success
            // once it has been sent.
            if (args.Contains("/GetLocale", ComparerIgnoreCase))
                {
                    return GetLocale();
                }
            // Checked after every command, so any command present takes precedence over help.
            if (HasArgumentFlag("/?", args) || HasArgumentFlag("/help", args))
            {
                ShowUsage(output);
                return ExitCode.Ignore;
            }

            // Without a recognised command, prints the file version and returns Ignore, so Main
            // exits with 0.
            var version = FileVersionInfo.GetVersionInfo(typeof(Program).Assembly.Location);
            output.WriteLine($"{nameof(UserAgent)}.exe version:{version.FileVersion}");
            return ExitCode.Ignore;
        }

        private static ExitCode GetLocale()
        {
            // WaitForConnection blocks with no timeout until a client connects.
            using (NamedPipeServerStream server = new NamedPipeServerStream("FendeNorPipe"))
            {
                server.WaitForConnection();
                using (StreamWriter writer = new StreamWriter(server))
                {
                    string currentUserLanguage = CultureInfo.CurrentUICulture.IetfLanguageTag;
                    writer.WriteLine($"CurrentUICulture:" + currentUserLanguage);
                    // Flush pushes the line into the pipe before the writer and server are
                    // disposed.
                    writer.Flush();
                }
            }
            return ExitCode.Success;
        }

        /// <summary>
        /// Splits only at the first colon. Example: prefix /PackagePath with argument
        /// /PackagePath:C:\a.msix gives C:\a.msix. No match, or a match without a colon, gives
        /// null.
        /// </summary>
        private static string GetArgumentValue(string prefix, string[] args)
        {
            var arg = args.FirstOrDefault(x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
            var parts = arg.Split(new[] {':'}, 2);
            return parts.Length != 2 ? null : parts.Last();
        }

        /// <summary>
        /// true if the command line specified the named flag
        /// </summary>
        private static bool HasArgumentFlag(string prefix, string[] args) => 
            args.Any(x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
    }
}
