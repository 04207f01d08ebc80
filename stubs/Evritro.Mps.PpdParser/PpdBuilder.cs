// Stand-in for Evritro.Mps.PpdParser.PpdBuilder (maker's library, not in the repository): asking the printer itself
// (a device) for its capabilities is not rebuilt; the PPD is generated from the queue's own IPP option choices
// (media, sides, collation) over a generic set of sizes and duplex modes.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evritro.Mps.SecurePullPrint.Interfaces;
using Newtonsoft.Json.Linq;

namespace Evritro.Mps.PpdParser
{
    public class PpdBuilder : IPpdBuilder
    {
        public static PpdBuilder Instance { get; } = new PpdBuilder();

        private static readonly (string Name, string Dimension, string IppName)[] Sizes =
        {
            ("Letter", "612 792", "na_letter_8.5x11in"),
            ("Legal", "612 1008", "na_legal_8.5x14in"),
            ("A4", "595 842", "iso_a4_210x297mm"),
            ("A3", "842 1191", "iso_a3_297x420mm"),
            ("A5", "420 595", "iso_a5_148x210mm"),
        };

        public PpdFile GetPpdFor(DirectPrinter printer, object printerAttributes)
        {
            var options = ReadOptions(printer?.IppQueueConfiguration);
            var media = options.TryGetValue("media-default", out var m) ? Sizes.FirstOrDefault(s => s.IppName == m).Name : null;
            var duplex = options.TryGetValue("sides-default", out var sides)
                ? sides == "two-sided-long-edge" ? "DuplexNoTumble" : sides == "two-sided-short-edge" ? "DuplexTumble" : "None"
                : "None";
            var collate = options.TryGetValue("multiple-document-handling-default", out var mdh) && mdh.Contains("uncollated") ? "False" : "True";

            var text = new StringBuilder()
                .AppendLine("*PPD-Adobe: \"4.3\"")
                .AppendLine($"*ModelName: \"{printer?.QueueName}\"")
                .AppendLine($"*NickName: \"{printer?.DisplayName ?? printer?.QueueName}\"")
                .AppendLine($"*DefaultPageSize: {media ?? "Letter"}")
                .AppendLine($"*DefaultPaperDimension: {media ?? "Letter"}");
            foreach (var size in Sizes)
            {
                text.AppendLine($"*PaperDimension {size.Name}/{size.Name}: \"{size.Dimension}\"");
            }
            text.AppendLine($"*DefaultDuplex: {duplex}");
            foreach (var mode in new[] { "None", "DuplexNoTumble", "DuplexTumble" })
            {
                text.AppendLine($"*Duplex {mode}/{mode}: \"\"");
            }
            text.AppendLine($"*DefaultCollate: {collate}")
                .AppendLine("*Collate True/On: \"\"")
                .AppendLine("*Collate False/Off: \"\"");
            return new PpdFile(text.ToString());
        }

        private static Dictionary<string, string> ReadOptions(string ippQueueConfiguration)
        {
            var selected = string.IsNullOrWhiteSpace(ippQueueConfiguration) ? null : JObject.Parse(ippQueueConfiguration)["SelectedOptions"] as JObject;
            return selected?.Properties().ToDictionary(p => p.Name, p => (string)p.Value) ?? new Dictionary<string, string>();
        }
    }
}
