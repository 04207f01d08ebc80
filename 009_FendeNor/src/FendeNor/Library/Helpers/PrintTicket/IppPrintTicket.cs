/*
 * Translates a print ticket into IPP job-template attributes, mostly one read-only property per
 * attribute. Each getter reads either the typed CommonFeatures or a raw option through
 * GetFeatureOption, and most return null when the ticket has no usable setting so the caller can
 * skip them. Getters build a fresh attribute on every access and keep no state of their own. Enum
 * display names and print-ticket option keywords become hyphenated IPP keywords through
 * SplitCamelCase and PddToIppKeyword.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using Microsoft.Extensions.Logging;
using Evritro.CoreLibrary;
using Evritro.CoreLibrary.Extensions;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Attribute.Value;

namespace FendeNor.Library.Helpers.PrintTicket
{
    public class IppPrintTicket : WholePrintTicket
    {
        public IppPrintTicket(byte[] xml, ILogger logger) : base(xml, logger)
        {
        }

        public IppAttribute Collate
        {
            get
            {
                if (CommonFeatures.Collation == null)
                {
                    return null;
                }

                // The collation's display name, lowercased, is sent as the sheet-collate keyword.
                return new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Keyword, "sheet-collate",
                    CommonFeatures.Collation.Value.GetDisplayName().ToLower());
            }
        }

        public IppAttribute MultipleDocumentHandling
        {
            get
            {
                // Sent only when collation is something other than Unknown (GetValueOrDefault
                // first turns an unset value into the enum's default) and copies is set and at
                // least 1; Collated picks the collated-copies keyword, and every other collation
                // picks the uncollated one.
                if (CommonFeatures.Collation.GetValueOrDefault() == Collation.Unknown || CommonFeatures.CopyCount is null or <1)
                {
                    return null;
                }

                return new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Keyword, "multiple-document-handling",
                    CommonFeatures.Collation == Collation.Collated ? "separate-documents-collated-copies" : "separate-documents-uncollated-copies");
            }
        }

        public IppAttribute CopyCount
        {
            get
            {
                // The ticket's copy count is sent unchanged as the copies integer.
                return CommonFeatures.CopyCount == null ? null : new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Integer, "copies", CommonFeatures.CopyCount.Value);
            }
        }

        public IppAttribute Duplexing
        {
            get
            {
                // SplitCamelCase turns the display name into a keyword; a name such as
                // TwoSidedLongEdge becomes two-sided-long-edge.
                return CommonFeatures.Duplexing == null
                    ? null
                    : new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Keyword, "sides",
                        SplitCamelCase(CommonFeatures.Duplexing.Value.GetDisplayName()));
            }
        }

        public IppAttribute OutputColor
        {
            get
            {
                // Unset and Unknown send nothing. Color maps to color, and every other value,
                // grayscale included, maps to monochrome.
                if (CommonFeatures.OutputColor == null || CommonFeatures.OutputColor == System.Printing.OutputColor.Unknown)
                {
                    return null;
                }

                string value = CommonFeatures.OutputColor.Value == System.Printing.OutputColor.Color ? "color" : "monochrome";

                return new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Keyword, "print-color-mode", value);
            }
        }

        public IppAttribute OutputQuality
        {
            get
            {
                // Draft sends 3 and High sends 5. Any other set quality, Normal and Unknown
                // included, falls back to 4.
                switch (CommonFeatures.OutputQuality)
                {
                    case null:
                        return null;
                    case System.Printing.OutputQuality.Draft:
                        return new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Enum, "print-quality", 3);
                    case System.Printing.OutputQuality.High:
                        return new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Enum, "print-quality", 5);
                    default:
                        return new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Enum, "print-quality", 4);
                }
            }
        }

        public Collection MediaCol
        {
            get
            {
                // Each local function yields one collection member, or null when its setting is
                // missing. The outer collection is created regardless, so this getter never
                // returns null.
                MemberName PageMediaSize()
                {
                    (int width, int height)? mediaSize = GetMediaSize(CommonFeatures.PageMediaSize);
                    if (mediaSize is null)
                    {
                        return null;
                    }

                    return new MemberName(IppAttributeTag.JobTemplate, "media-size",
                        new Collection(IppAttributeTag.JobTemplate, "",
                            new MemberName(IppAttributeTag.JobTemplate, "x-dimension",
                                new Integer(mediaSize.Value.width)),
                            new MemberName(IppAttributeTag.JobTemplate, "y-dimension",
                                new Integer(mediaSize.Value.height))));
                }

                MemberName PageMediaType()
                {
                    // PddToIppKeyword kebab-cases the option name, then puts a hyphen wherever a
                    // digit follows a non-digit, so a trailing number becomes its own keyword
                    // part.
                    string mediaType = GetFeatureOption<string>("PageMediaType");

                    return mediaType == null
                        ? null
                        : new MemberName(IppAttributeTag.JobTemplate, "media-type",
                            new Keyword(mediaType.PddToIppKeyword()));
                }

                MemberName InputBin()
                {
                    string jobInputBin = GetFeatureOption<string>("JobInputBin");

                    if (jobInputBin == null) return null;

                    // The old printer driver might send "AutoSelect" which is not an IPP keyword
                    // The correct keyword is "Auto"
                    if (jobInputBin == "AutoSelect")
                    {
                        jobInputBin = "Auto";
                    }

                    return new MemberName(IppAttributeTag.JobTemplate, "media-source",
                        new Keyword(jobInputBin.PddToIppKeyword()));
                }

                return new Collection(IppAttributeTag.JobTemplate, "media-col",
                    PageMediaSize(),
                    PageMediaType(),
                    InputBin());
            }
        }

        public IppAttribute OutputBin
        {
            get
            {
                // Read from the JobOutputBin option and converted the same way as the media-col
                // keywords.
                string outputBin = GetFeatureOption<string>("JobOutputBin");

                return outputBin == null
                    ? null
                    : new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Keyword, "output-bin",
                        new Keyword(outputBin.PddToIppKeyword()));
            }
        }

        public IppAttribute PageOrder
        {
            get
            {
                // The page order display name is lowercased without hyphenation.
                return CommonFeatures.PageOrder == null
                    ? null
                    : new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Keyword, "page-order-received",
                        CommonFeatures.PageOrder.Value.GetDisplayName().ToLower());
            }
        }

        public IppAttribute PageOrientation
        {
            get
            {
                // IPP orientation-requested codes: 3 portrait, 4 landscape, 5 reverse-landscape,
                // 6 reverse-portrait. Unset or Unknown sends nothing.
                int? orientation = CommonFeatures.PageOrientation switch
                {
                    System.Printing.PageOrientation.Portrait => 3,
                    System.Printing.PageOrientation.Landscape => 4,
                    System.Printing.PageOrientation.ReverseLandscape => 5,
                    System.Printing.PageOrientation.ReversePortrait => 6,
                    _ => (int?)null
                };

                return orientation == null
                    ? null
                    : new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Enum, "orientation-requested",
                        orientation.Value);
            }
        }

        public IppAttribute PageResolution
        {
            get
            {
                // Both X and Y must be present; a resolution with only one axis sends nothing.
                if (CommonFeatures.PageResolution?.X == null || CommonFeatures.PageResolution?.Y == null)
                {
                    return null;
                }

                return new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Resolution, "resolution",
                    new Resolution(CommonFeatures.PageResolution.X.Value, CommonFeatures.PageResolution.Y.Value, 3));
            }
        }

        public IppAttribute PagesPerSheet
        {
            get
            {
                // The pages-per-sheet count is sent as the number-up integer.
                return CommonFeatures.PagesPerSheet == null ? null : new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Integer, "number-up", new Integer(CommonFeatures.PagesPerSheet.Value));
            }
        }

        public IppAttribute PagesPerSheetDirection
        {
            get
            {
                // Hyphenated like Duplexing, so a direction named RightBottom becomes
                // right-bottom.
                return CommonFeatures.PagesPerSheetDirection == null ? null : new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Keyword, "presentation-direction-number-up",
                    SplitCamelCase(CommonFeatures.PagesPerSheetDirection.Value.GetDisplayName()));
            }
        }

        public IppAttribute Finishing
        {
            get
            {
                // Each option resolves to at most one IppFinishings value. The predicate passed
                // with it restricts the PDD keyword lookup to that option's family of finishings.
                var finishings = new List<int>
                {
                    (int)ToFinishing(GetFeatureOption<string>("JobStapleAllDocuments"), IsStaple),
                    (int)ToFinishing(GetFeatureOption<string>("DocumentBind"), IsBind),
                    (int)ToFinishing(GetFeatureOption<string>("DocumentHolePunch"), IsPunch),
                    (int)ToFinishing(GetFeatureOption<string>("DocumentFold"), IsFold)
                };

                // Booklet is a boolean option rather than a keyword: only a value of true, in any
                // letter case, adds the Booklet finishing.
                if (StringComparer.OrdinalIgnoreCase.Equals(GetFeatureOption<string>("DocumentBooklet"), "true"))
                {
                    finishings.Add((int)IppFinishings.Booklet);
                }

                // Absent or unrecognised options resolve to None and are removed here. If nothing
                // remains, no finishings attribute is sent; a stapling option and a punching
                // option that both resolve give a two-value enum array.
                finishings = finishings.Where(v => v != (int)IppFinishings.None).ToList();

                return finishings.Count == 0 ? null : new IppAttribute(IppAttributeTag.JobTemplate, IppAttributeTag.Enum, "finishings", finishings.ToArray());
            }
        }

        /// <summary>
        /// The range patterns rely on the numeric order of IppFinishings members: every value
        /// between the named first and last members counts. EdgeStitch values count as stapling
        /// here and as binding in IsBind.
        /// </summary>
        private static bool IsStaple(IppFinishings f)
        {
            switch (f)
            {
                case IppFinishings.Staple:
                case IppFinishings.SaddleStitch:
                case IppFinishings.EdgeStitch:
                case >= IppFinishings.StapleTopLeft and <= IppFinishings.StapleBottomRight:
                case >= IppFinishings.EdgeStitchLeft and <= IppFinishings.EdgeStitchBottom:
                case >= IppFinishings.StapleDualLeft and <= IppFinishings.StapleTripleBottom:
                    return true;
                default:
                    return false;
            }
        }

        private static bool IsBind(IppFinishings f)
        {
            switch (f)
            {
                case IppFinishings.Bind:
                case IppFinishings.EdgeStitch:
                case >= IppFinishings.BindLeft and <= IppFinishings.BindBottom:
                case >= IppFinishings.EdgeStitchLeft and <= IppFinishings.EdgeStitchBottom:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// IsPunch and IsFold follow the same ordering rule: the base value plus every member from
        /// the first to the last named one.
        /// </summary>
        private static bool IsPunch(IppFinishings f)
        {
            return f == IppFinishings.Punch || (f >= IppFinishings.PunchTopLeft && f <= IppFinishings.PunchMultipleBottom);
        }

        private static bool IsFold(IppFinishings f)
        {
            return f == IppFinishings.Fold || (f >= IppFinishings.FoldAccordion && f <= IppFinishings.FoldEngineeringZ);
        }

        /// <summary>
        /// Tries three lookups in order. First, Enum.TryParse reads a case-insensitive
        /// IppFinishings name or number. Next, EnumExtensions looks the keyword up by name. Last, a
        /// PDD keyword lookup is filtered by the predicate. Only the last step uses the predicate,
        /// so a keyword that matches directly is returned whatever its family. Blank or unmatched
        /// keywords give None, which Finishing drops.
        /// </summary>
        private IppFinishings ToFinishing(string keyword, System.Func<IppFinishings, bool> predicate)
        {
            if (string.IsNullOrWhiteSpace(keyword))
            {
                return IppFinishings.None;
            }

            if (System.Enum.TryParse(keyword, true, out IppFinishings parsedFinishing))
            {
                return parsedFinishing;
            }

            if (EnumExtensions.TryGetEnumFromName<IppFinishings>(keyword, out IppFinishings namedFinishing))
            {
                return namedFinishing;
            }

            if (IppFinishingsExtensions.TryGetEnumFromPddKeyword<IppFinishings>(keyword, predicate, out IppFinishings pddFinishing))
            {
                return pddFinishing;
            }

            return IppFinishings.None;
        }

        public IEnumerable<IppAttribute> CustomAttributes
        {
            get
            {
                // Wraps each custom property in an IppAttribute. The list is rebuilt on every
                // access and is empty, never null, when there are no custom properties.
                return CustomAttributeProperties.Select(p =>
                    new IppAttribute(p.IppGroup, p.IppType, p.IppName, p.IppValue))
                    .ToList();
            }
        }

        /// <summary>
        /// Converts width and height to hundredths of a millimetre: each is multiplied by
        /// millimetresPerUnit and by 100, then rounded. A width of 816 gives 816 × 0.264583 = 215.9
        /// mm, so 21590. A missing width or height returns null, so PageMediaSize returns null.
        /// </summary>
        private static (int width, int height)? GetMediaSize(PageMediaSize pageMediaSize)
        {
            double millimetresPerUnit = 0.26458333333333334;

            if (pageMediaSize?.Width == null)
            {
                return null;
            }

            int width = (int)System.Math.Round(pageMediaSize.Width.Value * millimetresPerUnit * 100d);

            if (pageMediaSize?.Height == null)
            {
                return null;
            }

            int height = (int)System.Math.Round(pageMediaSize.Height.Value * millimetresPerUnit * 100d);

            return (width, height);
        }
    }
}
