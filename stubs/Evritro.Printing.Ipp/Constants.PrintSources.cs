// Stand-in for the maker's IPP library: the IPP "media-source" keywords (PWG 5100.7), used by 005.
using System.Collections.Generic;
using System.Linq;

namespace Evritro.Printing.Ipp
{
    public static partial class Constants
    {
        /// <summary>Media-source keywords a printer may list in "media-source-supported".</summary>
        public static readonly IReadOnlyList<string> IppPrintSources = new[]
            {
                "alternate", "alternate-roll", "auto", "bottom", "by-pass-tray", "center", "disc", "envelope",
                "hagaki", "large-capacity", "left", "main", "main-roll", "manual", "middle", "photo", "rear",
                "right", "side", "top",
            }
            .Concat(Enumerable.Range(1, 20).Select(i => $"tray-{i}"))
            .Concat(Enumerable.Range(1, 10).Select(i => $"roll-{i}"))
            .ToArray();
    }
}
