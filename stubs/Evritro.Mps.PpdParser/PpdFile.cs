// Stand-in for Evritro.Mps.PpdParser.PpdFile (maker's library, not in the repository): a PostScript Printer
// Description read as its "*Keyword Option/Text: Value" lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Evritro.Mps.PpdParser
{
    public class PpdFile
    {
        private static readonly Regex EntryRegex = new Regex(@"^\*(?<key>[^\s:]+)(\s+(?<option>[^:/]+)(/[^:]*)?)?\s*:\s*(?<value>.*)$");

        public PpdFile(string text)
        {
            Text = text ?? string.Empty;
            Entries = Text.Split('\n')
                .Select(l => EntryRegex.Match(l.TrimEnd('\r')))
                .Where(m => m.Success)
                .Select(m => (Key: "*" + m.Groups["key"].Value, Option: m.Groups["option"].Value.Trim(), Value: m.Groups["value"].Value.Trim().Trim('"')))
                .ToList();
        }

        public string Text { get; }

        public IReadOnlyList<(string Key, string Option, string Value)> Entries { get; }

        /// <summary>Writes the PPD (Latin-1 unless another encoding is given).</summary>
        public void Save(string path, Encoding encoding)
        {
            File.WriteAllText(path, Text, encoding ?? Encoding.Latin1);
        }

        /// <summary>The paper sizes: options of *PaperDimension.</summary>
        public IEnumerable<string> GetPaperDimensions() => OptionsOf("*PaperDimension");

        /// <summary>The options of *Duplex.</summary>
        public IEnumerable<string> GetDuplexOptions() => OptionsOf("*Duplex");

        /// <summary>The value of "*Default&lt;Key&gt;" for a key such as "*Collate".</summary>
        public string GetDefault(string key) =>
            Entries.FirstOrDefault(e => string.Equals(e.Key, "*Default" + key.TrimStart('*'), StringComparison.Ordinal)).Value;

        private IEnumerable<string> OptionsOf(string key) =>
            Entries.Where(e => e.Key == key && e.Option.Length > 0).Select(e => e.Option).Distinct().ToList();
    }
}
