/*
 * Turns a queue configuration, given as JSON or as CSV text, into command-line options and applies
 * them to a Windows print queue by running printcfg.exe with the "fendenor" verb at printer scope.
 * The two public entry points differ only in how the options are parsed. A shared private overload
 * checks the queue name, runs the parser and the tool, and can turn failures into log entries. The
 * tool path is looked up under Program Files and cached per instance. A lookup that finds nothing
 * is tried again on the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElteLix.SecurePullPrint.Core;
using ElteLix.SecurePullPrint.Service;

namespace SecurePullPrint.Service.Windows
{
    internal class IppQueueHelper
    {
        /// <summary>
        /// Parses JSON or CSV into an IppQueueConfiguration and maps each selected option to a
        /// command-line argument; one instance serves every call on this helper.
        /// </summary>
        private readonly IppQueueConfigMapper _mapper = new IppQueueConfigMapper();
        /// <summary>
        /// Holds the result of ProbeCliTool and stays null while the tool hasn't been found, so the
        /// lookup repeats until it succeeds.
        /// </summary>
        private string _cliToolPath;

        public void ApplyIppQueueConfiguration(string osQueueName, string configurationJson, bool dontThrow = false)
        {
            ApplyIppQueueConfiguration(osQueueName,
                () => _mapper.ConfigurationFromJson(configurationJson),
                dontThrow);
        }

        public void ApplyIppSecureQueueOptions(string osQueueName, string ippSecureQueueOptions, bool dontThrow = false)
        {
            ApplyIppQueueConfiguration(osQueueName,
                () => _mapper.ConfigurationFromCsv(ippSecureQueueOptions),
                dontThrow);
        }

        /// <summary>
        /// Parsing runs inside the try through the delegate, so malformed JSON or CSV is only
        /// logged when dontThrow is true; an empty queue name always throws, even then, because the
        /// check sits before the try.
        /// </summary>
        private void ApplyIppQueueConfiguration(string osQueueName, Func<IppQueueConfiguration> configProvider, bool dontThrow)
        {
            if (string.IsNullOrEmpty(osQueueName))
            {
                throw new ArgumentException(nameof(osQueueName));
            }

            try
            {
                var configuration = configProvider();
                // A null configuration passes null options, which ApplyConfiguration treats as
                // nothing to apply.
                ApplyConfiguration(osQueueName, configuration?.SelectedOptions);
            }
            catch (Exception ex) when (dontThrow)
            {
                Logger.LogError($"[IppQueueHelper.ApplyIppQueueConfiguration] Exception: {ex.Message}");
            }
        }

        private void ApplyConfiguration(string osQueueName, Dictionary<string, string> selectedOptions)
        {
            var optionsArgs = GetOptionsArgs(selectedOptions);
            // With no options the tool isn't started, so no path lookup or process launch happens
            // and no error can arise.
            if (string.IsNullOrWhiteSpace(optionsArgs))
            {
                return;
            }

            // Embedded double quotes are doubled before the name is wrapped in quotes, e.g. a"b
            // becomes a""b.
            var queueNameSafe = osQueueName.Replace("\"", "\"\"");
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = GetCliToolPath() ?? throw new FileNotFoundException("Cannot locate ipp cli tool."),
                Arguments = $"fendenor \"{queueNameSafe}\" --scope Printer {optionsArgs}",
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };

            Logger.Log("[IppQueueHelper.ApplyConfiguration] Calling printcfg with arguments:");
            Logger.Log("[IppQueueHelper.ApplyConfiguration] " + startInfo.Arguments);

            using (var process = System.Diagnostics.Process.Start(startInfo) ?? throw new InvalidOperationException($"Cannot start {startInfo.FileName}"))
            {
                // 1 minute
                int timeoutMs = 60000;

                // A timeout raises TimeoutException to the caller, and the dontThrow filter
                // catches that exception too.
                if (!process.WaitForExit(timeoutMs))
                {
                    throw new TimeoutException($"Ipp cli tool timed out in 60 seconds.");
                }
                else if (process.ExitCode != 0)
                {
                    // Standard error is read only after a nonzero exit, so the tool's message is
                    // logged before the exception is thrown.
                    var message = process.StandardError.ReadToEnd();
                    Logger.LogError($"[IppQueueHelper.ApplyConfiguration] cli tool exists {process.ExitCode}. '{message}'");
                    throw new InvalidOperationException($"Ipp cli tool exits with code {process.ExitCode}");
                }
            }
        }

        private string GetOptionsArgs(IReadOnlyDictionary<string, string> options)
        {
            if(options == null || options.Count == 0)
            {
                return null;
            }
            // Mapped arguments are joined with single spaces in the dictionary's enumeration
            // order, e.g. two entries mapped to A and B give "A B".
            return string.Join(" ", options.Select(_mapper.MapToCliArgument));
        }

        private string GetCliToolPath()
        {
            _cliToolPath = _cliToolPath ?? ProbeCliTool();
            return _cliToolPath;
        }

        private string ProbeCliTool()
        {
            const string brandingDisplayName = "Evritro IPP FendeNor Driver";
            var strPrinterSubFolder = "ElteLix";
            var strProductName = "Evritro Print Scout IPP Driver";
            if (brandingDisplayName.StartsWith("HP", StringComparison.OrdinalIgnoreCase))
            {
                strPrinterSubFolder = "HP";
                strProductName = "HP Print Scout IPP Driver";
            }

            // The path is Program Files, then a subfolder, then a product folder, then
            // printcfg.exe; in a 32-bit process on 64-bit Windows, SpecialFolder.ProgramFiles
            // resolves to the x86 Program Files folder.
            var cliToolPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), strPrinterSubFolder, strProductName, "printcfg.exe");
            if (File.Exists(cliToolPath))
            {
                return cliToolPath;
            }

            Logger.LogError($"[IppQueueConfigurationHelper.ProbeCliTool] cli tool for '{brandingDisplayName}' not found: '{cliToolPath}'");
            return null;
        }
    }
}
