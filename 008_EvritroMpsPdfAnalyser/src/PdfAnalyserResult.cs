/*
 * Holds what one PdfAnalyser run found: page and color counts, paper size, document metadata,
 * timing and per-page details. Setters are internal, so only the analyser fills the result. When a
 * run fails, Exception is set and the other fields keep whatever was gathered, with Pages possibly
 * coming from the pattern-matching fallback.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Evritro.Mps.PdfAnalyser
{
    public class PdfAnalyserResult
    {
        public int Pages { get; internal set; }
        public int PagesColor { get; internal set; }
        public PaperSize PaperSize { get; internal set; }
        public Exception Exception { get; internal set; }

        // basic information
        public string Version { get; internal set; }
        public string Creator { get; internal set; }
        public string Producer { get; internal set; }
        public string Permissions { get; internal set; }

        public int FileSize { get; internal set; }
        public TimeSpan ProcessTime { get; internal set; }

        public List<PageResult> PageResults { get; internal set; }

        /// <summary>
        /// Builds a multi-line summary in which unset values print as empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Pages      : {Pages}");
            sb.AppendLine($"ColorPages : {PagesColor}");
            sb.AppendLine($"PaperSize  : {PaperSize}");
            sb.AppendLine();

            sb.AppendLine("Version    : " + Version);
            sb.AppendLine("Creator    : " + Creator);
            sb.AppendLine("Producer   : " + Producer);
            sb.AppendLine("Permissions: " + Permissions);
            sb.AppendLine($"FileSize   : {FileSize}");
            sb.AppendLine($"ProcessTime: {(int) ProcessTime.TotalMilliseconds}ms");
            sb.AppendLine("Error      : " + Exception?.Message);
            return sb.ToString();
        }
    }
}
