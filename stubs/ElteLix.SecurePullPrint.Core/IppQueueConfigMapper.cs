// Stand-in for ElteLix.SecurePullPrint.Core.IppQueueConfigMapper (maker's library, not in the repository).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ElteLix.SecurePullPrint.Core
{
    /// <summary>
    /// Reads IPP queue options from the cloud's JSON or from the registry's "key=value,key=value" list, and
    /// turns one option into a printcfg argument.
    /// </summary>
    public class IppQueueConfigMapper
    {
        public IppQueueConfiguration ConfigurationFromJson(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<IppQueueConfiguration>(json);
        }

        public IppQueueConfiguration ConfigurationFromCsv(string csv)
        {
            if (string.IsNullOrWhiteSpace(csv))
            {
                return null;
            }

            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in csv.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split(new[] { '=' }, 2);
                if (parts.Length == 2 && parts[0].Trim().Length > 0)
                {
                    options[parts[0].Trim()] = parts[1].Trim();
                }
            }
            return new IppQueueConfiguration { SelectedOptions = options };
        }

        /// <summary>IPP keyword (without "-default") to the printcfg option and its value names.</summary>
        private static readonly Dictionary<string, (string Option, Dictionary<string, string> Values)> CliOptions =
            new Dictionary<string, (string, Dictionary<string, string>)>(StringComparer.OrdinalIgnoreCase)
            {
                ["sides"] = ("--duplex", Map("one-sided=OneSided", "two-sided-long-edge=TwoSidedLongEdge", "two-sided-short-edge=TwoSidedShortEdge")),
                ["print-color-mode"] = ("--output-color", Map("color=Color", "monochrome=Monochrome", "auto=Color")),
                ["orientation-requested"] = ("--page-orientation", Map("3=Portrait", "4=Landscape", "5=ReverseLandscape", "6=ReversePortrait")),
                ["print-quality"] = ("--output-quality", Map("3=Draft", "4=Normal", "5=High")),
                ["multiple-document-handling"] = ("--collation", Map("separate-documents-collated-copies=Collated", "separate-documents-uncollated-copies=Uncollated")),
                ["copies"] = ("--copies", null),
                ["number-up"] = ("--pages-per-sheet", null),
                ["media"] = ("--page-media-size", null),
                ["media-type"] = ("--page-media-type", null),
                ["media-source"] = ("--input-bin", null),
                ["output-bin"] = ("--output-bin", null),
            };

        /// <summary>
        /// One option as a printcfg argument: known IPP keywords become printcfg's option with its value name
        /// ("sides-default" "two-sided-long-edge" gives "--duplex TwoSidedLongEdge"); others pass as "--keyword value".
        /// </summary>
        public string MapToCliArgument(KeyValuePair<string, string> option)
        {
            var keyword = option.Key.EndsWith("-default", StringComparison.OrdinalIgnoreCase) ? option.Key.Substring(0, option.Key.Length - 8) : option.Key;
            var value = option.Value ?? string.Empty;
            var name = "--" + keyword;
            if (CliOptions.TryGetValue(keyword, out var cli))
            {
                name = cli.Option;
                value = cli.Values != null && cli.Values.TryGetValue(value, out var mapped) ? mapped : value;
            }
            if (value.Length == 0 || value.Any(c => char.IsWhiteSpace(c) || c == '"'))
            {
                value = "\"" + value.Replace("\"", "\\\"") + "\"";
            }
            return $"{name} {value}";
        }

        private static Dictionary<string, string> Map(params string[] pairs) =>
            pairs.Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1], StringComparer.OrdinalIgnoreCase);
    }
}
