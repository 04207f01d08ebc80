using System.Collections.Generic;
using System.Linq;

namespace FendeNorDriverUI.Models
{
    public static class PrinterPreferences
    {
        /// <summary>
        /// Every preference the dialog offers, in the order it shows them.
        /// </summary>
        public static readonly string[] All =
        {
            "JobCopiesAllDocuments",
            "DocumentCopiesAllPages",
            "PageOutputColor",
            "JobDuplexAllDocumentsContiguously",
            "PageMediaSize",
            "PageOrientation",
            "PageMediaType",
            "PageOutputQuality",
            "JobInputBin",
            "JobOutputBin",
            "DocumentCollate",
            "JobPageOrder",
            "DocumentNUp",
            "DocumentBooklet",
            "JobStapleAllDocuments",
            "DocumentBind",
            "DocumentFold",
            "DocumentHolePunch",
            "PageWatermark",
            "PageWatermarkTextText",
            "PageWatermarkTextColor",
            "PageWatermarkTextFontSize",
            "PageWatermarkTextAngle",
        };

        private static readonly (string Group, string[] Preferences)[] Layout =
        {
            ("Standard", new[] { "JobCopiesAllDocuments", "DocumentCopiesAllPages", "PageOutputColor", "JobDuplexAllDocumentsContiguously", "PageMediaSize", "PageOrientation" }),
            ("MediaAndQuality", new[] { "PageMediaType", "PageOutputQuality", "JobInputBin" }),
            ("PaperHandling", new[] { "JobOutputBin", "DocumentCollate", "JobPageOrder", "DocumentNUp" }),
            ("Finishing", new[] { "DocumentBooklet", "JobStapleAllDocuments", "DocumentBind", "DocumentFold", "DocumentHolePunch" }),
            ("PageWatermark", new[] { "PageWatermark", "PageWatermarkTextText", "PageWatermarkTextColor", "PageWatermarkTextFontSize", "PageWatermarkTextAngle" }),
        };

        /// <summary>
        /// Sorts the built preferences into the dialog's groups; a group without preferences is left out, and the
        /// watermark settings follow the watermark switch when it is there.
        /// </summary>
        public static IReadOnlyList<PrinterPreferenceGroup> Groups(IDictionary<string, PrinterPreference> preferences)
        {
            return Layout
                .Select(g => (g.Group, Preferences: g.Preferences.Where(preferences.ContainsKey).Select(p => preferences[p]).ToArray()))
                .Where(g => g.Preferences.Length > 0)
                .Select(g => g.Preferences.Any(p => p.Name == "PageWatermark")
                    ? new PrinterPreferenceGroupPageWatermark(g.Group, g.Preferences)
                    : new PrinterPreferenceGroup(g.Group, g.Preferences))
                .ToList();
        }
    }
}
