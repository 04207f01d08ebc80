/*
 * Builds a Print Schema print ticket XML document from IPP-style default attributes such as
 * "media-source-default" or "staple-default". CreatePrintTicketDom parses a fixed template, then
 * UpdatePrintTicketDoc runs six Apply steps. Each step reads one attribute and maps its value
 * through a case-insensitive table to a Print Schema option name. AddFeatureOption then appends a
 * Feature element only when the queue capabilities list that option for that feature. Values
 * missing from the input or from a table fall back to the table's empty-string entry.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using ElteLix.SecurePullPrint.Core;

namespace SecurePullPrint.Service.Windows.IppPrintPreference
{
    public class PrintTicketDom
    {
        /// <summary>
        /// The root declares the psk and ipp prefixes that the later name attribute values rely on,
        /// and it starts with collation already set. Features are appended as children of this
        /// root.
        /// </summary>
        public const string PrintTicketTemplate = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<psf:PrintTicket
  xmlns:psf=""http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework""
  xmlns:psk=""http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords""
  xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
  xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
  xmlns:ipp=""http://schemas.microsoft.com/windows/2018/04/printing/printschemakeywords/Ipp""
  version=""1"">
  <psf:Feature name=""psk:DocumentCollate"">
    <psf:Option name=""psk:Collated"" />
  </psf:Feature>
</psf:PrintTicket>";
        /// <summary>
        /// Used when CreatePrintTicketDom gets null defaults; nothing writes to it.
        /// </summary>
        private static readonly Dictionary<string, string> EmptyDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Each table maps an IPP keyword to an option QName and must keep an empty-string key.
        /// TryMapToKnownValue falls back to that key and would throw KeyNotFoundException without
        /// it. The empty key also covers an attribute that is absent from the input.
        /// </summary>
        private static readonly Dictionary<string, string> KnownJobInputBins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "", "psk:AutoSelect" },
            { "auto", "psk:AutoSelect" },
            { "manual", "ipp:Manual" },
            { "tray-1", "ipp:Tray1" },
            { "tray-2", "ipp:Tray2" },
            { "tray-3", "ipp:Tray3" },
            { "tray-4", "ipp:Tray4" },
            { "tray-5", "ipp:Tray5" },
            { "tray-6", "ipp:Tray6" },
            { "tray-7", "ipp:Tray7" },
            { "tray-8", "ipp:Tray8" },
            { "tray-9", "ipp:Tray9" },
            { "tray-10", "ipp:Tray10" },
        };

        /// <summary>
        /// Output bins fall back to ipp:Auto rather than psk:AutoSelect, and this table has no
        /// manual entry.
        /// </summary>
        private static readonly Dictionary<string, string> KnownJobOutputBins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "", "ipp:Auto" },
            { "auto", "ipp:Auto" },
            { "tray-1", "ipp:Tray1" },
            { "tray-2", "ipp:Tray2" },
            { "tray-3", "ipp:Tray3" },
            { "tray-4", "ipp:Tray4" },
            { "tray-5", "ipp:Tray5" },
            { "tray-6", "ipp:Tray6" },
            { "tray-7", "ipp:Tray7" },
            { "tray-8", "ipp:Tray8" },
            { "tray-9", "ipp:Tray9" },
            { "tray-10", "ipp:Tray10" },
        };

        /// <summary>
        /// Several spellings share one option; for example, "label" and "labels" both give
        /// psk:Label. A value such as "photographic" is absent and falls back to psk:AutoSelect.
        /// </summary>
        private static readonly Dictionary<string, string> KnownPageMediaTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "", "psk:AutoSelect" },
            { "auto", "psk:AutoSelect" },
            { "stationery", "psk:Plain" },
            { "letterhead", "ipp:StationeryLetterhead" },
            { "stationery-letterhead", "ipp:StationeryLetterhead" },
            { "transparency", "psk:Transparency" },
            { "label", "psk:Label" },
            { "labels", "psk:Label" },
            { "cardstock", "psk:CardStock" },
            { "cardstocks", "psk:CardStock" },
        };

        /// <summary>
        /// Plain "staple" chooses the top-left position.
        /// </summary>
        private static readonly Dictionary<string, string> KnownStaples = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "", "psk:None" },
            { "none", "psk:None" },
            { "staple", "psk:StapleTopLeft" },
            { "staple-top-left", "psk:StapleTopLeft" },
            { "staple-top-right", "psk:StapleTopRight" },
            { "staple-bottom-left", "psk:StapleBottomLeft" },
            { "staple-bottom-right", "psk:StapleBottomRight" },
            { "staple-dual-left", "psk:StapleDualLeft" },
            { "staple-dual-top", "psk:StapleDualTop" },
            { "staple-dual-right", "psk:StapleDualRight" },
            { "staple-dual-bottom", "psk:StapleDualBottom" },
            { "saddle-stitch", "psk:SaddleStitch" },
        };

        /// <summary>
        /// Plain "bind" maps to ipp:EdgeStitch, unlike the bind-left family, which maps to psk:Bind
        /// values.
        /// </summary>
        private static readonly Dictionary<string, string> KnownBinds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "", "psk:None" },
            { "none", "psk:None" },
            { "bind", "ipp:EdgeStitch" },
            { "bind-left", "psk:BindLeft" },
            { "bind-top", "psk:BindTop" },
            { "bind-right", "psk:BindRight" },
            { "bind-bottom", "psk:BindBottom" },
            { "edge-stitch-left", "psk:EdgeStitchLeft" },
            { "edge-stitch-top", "psk:EdgeStitchTop" },
            { "edge-stitch-right", "psk:EdgeStitchRight" },
            { "edge-stitch-bottom", "psk:EdgeStitchBottom" },
            { "fold-half", "ipp:FoldHalf" },
            { "fold-letter", "ipp:FoldLetter" },
            { "fold-parallel", "ipp:FoldParallel" },
            { "fold-z", "ipp:FoldZ" },
            { "fold-engineering-z", "ipp:FoldEngineeringZ" },
        };

        /// <summary>
        /// Plain "punch" is treated like punch-dual-left.
        /// </summary>
        private static readonly Dictionary<string, string> KnownPunches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "", "psk:None" },
            { "none", "psk:None" },
            { "punch", "ipp:HolePunchDualLeft" },
            { "punch-top-left", "ipp:HolePunchTopLeft" },
            { "punch-bottom-left", "ipp:HolePunchBottomLeft" },
            { "punch-top-right", "ipp:HolePunchTopRight" },
            { "punch-bottom-right", "ipp:HolePunchBottomRight" },
            { "punch-dual-left", "ipp:HolePunchDualLeft" },
            { "punch-dual-top", "ipp:HolePunchDualTop" },
            { "punch-dual-right", "ipp:HolePunchDualRight" },
            { "punch-dual-bottom", "ipp:HolePunchDualBottom" },
            { "punch-triple-left", "ipp:HolePunchTripleLeft" },
            { "punch-triple-top", "ipp:HolePunchTripleTop" },
            { "punch-triple-right", "ipp:HolePunchTripleRight" },
            { "punch-triple-bottom", "ipp:HolePunchTripleBottom" },
        };

        private readonly XElement _domRoot;
        private readonly PrintCapabilities _capabilities;
        private readonly IReadOnlyDictionary<string, string> _intendedDefaults;

        /// <summary>
        /// A document without a root throws ArgumentException, and null capabilities or defaults
        /// throw ArgumentNullException. The document is changed in place through _domRoot.
        /// </summary>
        public PrintTicketDom(XDocument dom, PrintCapabilities capabilities, IReadOnlyDictionary<string, string> intendedDefaults)
        {
            _domRoot = dom.Root ?? throw new ArgumentException("dom");
            _capabilities = capabilities ?? throw new ArgumentNullException(nameof(capabilities));
            _intendedDefaults = intendedDefaults ?? throw new ArgumentNullException(nameof(intendedDefaults));
        }

        /// <summary>
        /// Each call parses a new document, so it starts from the bare template and adds each
        /// supported feature once.
        /// </summary>
        public static XDocument CreatePrintTicketDom(PrintCapabilities capabilities, IReadOnlyDictionary<string, string> intendedDefaults)
        {
            var dom = XDocument.Parse(PrintTicketTemplate);
            var helper = new PrintTicketDom(dom, capabilities, intendedDefaults ?? EmptyDictionary);
            helper.UpdatePrintTicketDoc();
            return dom;
        }

        /// <summary>
        /// AddFeatureOption does not look for an existing Feature of the same name, so running this
        /// again on the same document appends a second copy of each supported feature.
        /// </summary>
        public void UpdatePrintTicketDoc()
        {
            ApplyInputTray();
            ApplyOutputTray();
            ApplyMediaType();
            ApplyStaple();
            ApplyBind();
            ApplyPunch();
        }

        /// <summary>
        /// For example, "media-source-default" = "Tray-2" matches "tray-2" case-insensitively and
        /// gives ipp:Tray2. A value of "tray-11", or a missing attribute, gives psk:AutoSelect.
        /// </summary>
        public void ApplyInputTray()
        {
            var intended = TryGetIntendedDefault("media-source-default");
            var supported = TryMapToKnownValue(KnownJobInputBins, intended);
            AddFeatureOption("psk:JobInputBin", supported);
        }

        public void ApplyOutputTray()
        {
            var intended = TryGetIntendedDefault("output-bin-default");
            var supported = TryMapToKnownValue(KnownJobOutputBins, intended);
            AddFeatureOption("psk:JobOutputBin", supported);
        }

        public void ApplyMediaType()
        {
            var intended = TryGetIntendedDefault("media-type-default");
            var supported = TryMapToKnownValue(KnownPageMediaTypes, intended);
            AddFeatureOption("psk:PageMediaType", supported);
        }

        public void ApplyStaple()
        {
            var intended = TryGetIntendedDefault("staple-default");
            var supported = TryMapToKnownValue(KnownStaples, intended);
            AddFeatureOption("psk:JobStapleAllDocuments", supported);
        }

        public void ApplyBind()
        {
            var intended = TryGetIntendedDefault("bind-default");
            var supported = TryMapToKnownValue(KnownBinds, intended);
            AddFeatureOption("psk:JobBindAllDocuments", supported);
        }

        public void ApplyPunch()
        {
            var intended = TryGetIntendedDefault("punch-default");
            var supported = TryMapToKnownValue(KnownPunches, intended);
            AddFeatureOption("psk:JobHolePunch", supported);
        }

        /// <summary>
        /// Both names are prefixed strings that PrintSchema.QNameToXName resolves before the
        /// capability check. A feature the queue lacks yields null, and the null-conditional
        /// comparison treats that the same as an unsupported option: nothing is added and only a
        /// verbose log records it.
        /// </summary>
        public void AddFeatureOption(string featureQName, string optionQName)
        {
            var feature = _capabilities.GetPrintFeature(PrintSchema.QNameToXName(featureQName, true, null));
            if (feature?.IsOptionSupported(PrintSchema.QNameToXName(optionQName, true, null)) != true)
            {
                Logger.LogVerbose("[PrintTicketDom.AddFeatureOption] '" + featureQName + " -> " + optionQName + "' not supported by queue capabilities.");
                return;
            }

            // The name attributes keep the prefixed strings as plain text, so they depend on the
            // psk and ipp prefixes declared on the template root.
            var psfOptionNode =
                new XElement(
                    PrintSchema.PsfFeature,
                        new XAttribute("name", featureQName),
                        new XElement(
                            PrintSchema.PsfOption,
                            new XAttribute("name", optionQName)));

            _domRoot.Add(psfOptionNode);
        }

        /// <summary>
        /// A missing key yields an empty string, which every table maps to its default option.
        /// </summary>
        private string TryGetIntendedDefault(string key) => _intendedDefaults.TryGetValue(key, out var value) ? value : string.Empty;

        /// <summary>
        /// Unknown or empty keys fall back to the table's empty-string entry. A null key would
        /// throw ArgumentNullException from the dictionary lookup.
        /// </summary>
        private static string TryMapToKnownValue(IReadOnlyDictionary<string, string> knownValues, string key) => knownValues.TryGetValue(key, out var value) ? value : knownValues[string.Empty];
    }
}
