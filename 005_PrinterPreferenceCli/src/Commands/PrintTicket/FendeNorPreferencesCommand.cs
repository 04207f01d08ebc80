/*
 * Checks and applies finishing, output-bin and watermark preferences on top of the shared
 * PreferencesCommand flow. Validate tests each supplied option against the printer's capabilities
 * XML and stops at the first failure. For each request it builds a list of candidate spellings:
 * the raw text, the IPP enum name and the PPD keyword. The overridden hooks build the same kind of
 * lists for input bin, media type and stapling. ApplyOptions writes the watermark text parameters
 * into the ticket XML before the base class applies the shared options.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Xml;
using System.Xml.XPath;
using CaseExtensions;
using JetBrains.Annotations;
using Evritro.Printing.Ipp;
using Serilog;
using Spectre.Console;
using Spectre.Console.Cli;
using static Evritro.Printing.Ipp.IppFinishingsExtensions;
using ValidationResult = Spectre.Console.ValidationResult;

namespace PrinterPreferenceCli.Commands.PrintTicket
{
    public class FendeNorPreferencesCommand : PreferencesCommand<FendeNorPreferencesCommand.Settings>
    {
        /// <summary>
        /// Options left unset stay null, and every check and write below skips a null or blank
        /// value.
        /// </summary>
        public sealed class Settings : PreferencesCommand.Settings
        {
            [CommandOption("--binding"), UsedImplicitly]
            [Description("Sets a value indicating whether, and where, a printer binds pages.")]
            public string Binding { get; set;}

            [CommandOption("--booklet"), UsedImplicitly]
            [Description("Sets a value indicating whether, printing is a booklet.")]
            public bool? Booklet { get; set; }

            [CommandOption("--folding"), UsedImplicitly]
            [Description("Sets a value indicating whether, and where, a printer folds pages.")]
            public string Folding { get; set;}

            [CommandOption("--output-bin"), UsedImplicitly]
            [Description("Sets a value indicating what output bin (paper tray) to use.")]
            public string OutputBin { get; set;}

            [CommandOption("--punching"), UsedImplicitly]
            [Description("Sets a value indicating whether, and where, a printer punching pages.")]
            public string Punching { get; set;}

            [CommandOption("--watermark"), UsedImplicitly]
            [Description("Sets a value indicating whether, printing applies this type of watermark.")]
            public string Watermark { get; set; }

            [CommandOption("--watermark-text"), UsedImplicitly]
            public string WatermarkText { get; set; }
            [CommandOption("--watermark-text-angle"), UsedImplicitly]
            public int? WatermarkTextAngle { get; set; }
            [CommandOption("--watermark-text-font-size"), UsedImplicitly]
            public int? WatermarkTextFontSize { get; set; }
            [CommandOption("--watermark-text-color"), UsedImplicitly]
            public string WatermarkTextColor { get; set; }
        }

        /// <summary>
        /// Runs the base checks first, then each supplied option in a fixed order, returning the
        /// first failing result so later options are not examined.
        /// </summary>
        public override ValidationResult Validate([NotNull] CommandContext context, [NotNull] Settings settings)
        {
            ValidationResult validationResult;
            
            validationResult = base.Validate(context, settings);
            if (!validationResult.Successful)
            {
                return validationResult;
            }

            var printCapabilities = GetPrintCapabilities();
            var xmlNamespaceManager = new XmlNamespaceManager(printCapabilities.NameTable);
            // The XPath queries in ValidateWatermarkParameterDefInteger use the psf prefix, so
            // they resolve only when the capabilities root element is itself written with that
            // prefix.
            xmlNamespaceManager.AddNamespace(printCapabilities.DocumentElement!.Prefix, printCapabilities.DocumentElement!.NamespaceURI);

            if (!string.IsNullOrWhiteSpace(settings.Binding))
            {
                // Relational patterns compare the underlying enum values, so the
                // EdgeStitchLeft..EdgeStitchBottom and BindLeft..BindBottom ranges depend on the
                // member order of IppFinishings. The same holds for the fold, punch and staple
                // ranges.
                validationResult = ValidateFeatureOption(printCapabilities, xmlNamespaceManager, settings, "DocumentBind", () => IppFinishingOptions<IppFinishings>("DocumentBind", settings.Binding, f => f is IppFinishings.Bind or IppFinishings.EdgeStitch or >= IppFinishings.EdgeStitchLeft and <= IppFinishings.EdgeStitchBottom or >= IppFinishings.BindLeft and <= IppFinishings.BindBottom));
                if (!validationResult.Successful)
                {
                    return validationResult;
                }
            }

            if (settings.Booklet.HasValue)
            {
                validationResult = ValidateFeatureOption(printCapabilities, xmlNamespaceManager, settings, "DocumentBooklet", () => new object[] {settings.Booklet.Value});
                if (!validationResult.Successful)
                {
                    return validationResult;
                }
            }

            if (!string.IsNullOrWhiteSpace(settings.Folding))
            {
                validationResult = ValidateFeatureOption(printCapabilities, xmlNamespaceManager, settings, "DocumentFold", () => IppFinishingOptions<IppFinishings>("DocumentFold", settings.Folding, f => f is IppFinishings.Fold or >= IppFinishings.FoldAccordion and <= IppFinishings.FoldEngineeringZ));
                if (!validationResult.Successful)
                {
                    return validationResult;
                }
            }

            if (!string.IsNullOrWhiteSpace(settings.Punching))
            {
                validationResult = ValidateFeatureOption(printCapabilities, xmlNamespaceManager, settings, "DocumentHolePunch", () => IppFinishingOptions<IppFinishings>("DocumentHolePunch", settings.Punching, f => f is IppFinishings.Punch or >= IppFinishings.PunchTopLeft and <= IppFinishings.PunchMultipleBottom));
                if (!validationResult.Successful)
                {
                    return validationResult;
                }
            }

            if (!string.IsNullOrWhiteSpace(settings.OutputBin))
            {
                // If the text parses case-insensitively as a System.Printing InputBin name, the
                // raw text is the only candidate. Otherwise its Ppdize form is offered as a second
                // spelling.
                validationResult = ValidateFeatureOption(printCapabilities, xmlNamespaceManager, settings, "JobOutputBin", () => Enum.TryParse(settings.OutputBin, true, out InputBin inputBin) ? new object[] {settings.OutputBin} : new object[] {settings.OutputBin, settings.OutputBin.Ppdize()});
                if (!validationResult.Successful)
                {
                    return validationResult;
                }
            }

            if (!string.IsNullOrWhiteSpace(settings.Watermark))
            {
                // ToPascalCase turns, for example, draft-copy into DraftCopy before matching.
                validationResult = ValidateFeatureOption(printCapabilities, xmlNamespaceManager, settings, "PageWatermark", () => new object[] {settings.Watermark.ToPascalCase()});
                if (!validationResult.Successful)
                {
                    return validationResult;
                }
            }

            // Angle and font size are checked even when not given, because the helper returns
            // success at once for a null value.
            validationResult = ValidateWatermarkParameterDefInteger(printCapabilities, xmlNamespaceManager, "PageWatermarkTextAngle", settings.WatermarkTextAngle);
            if (!validationResult.Successful)
            {
                return validationResult;
            }

            validationResult = ValidateWatermarkParameterDefInteger(printCapabilities, xmlNamespaceManager, "PageWatermarkTextFontSize", settings.WatermarkTextFontSize);
            if (!validationResult.Successful)
            {
                return validationResult;
            }

            // Colour is checked only by parsing it with System.Drawing's ColorConverter, which
            // accepts names such as Red or hex such as #FF0000. Any exception from the parse
            // becomes a validation error. The parsed colour is discarded, and ApplyOptions writes
            // the original text.
            if (!string.IsNullOrWhiteSpace(settings.WatermarkTextColor))
            {
                try
                {
                    var colorConvertor = new ColorConverter();
                    _ = colorConvertor.ConvertFromString(settings.WatermarkTextColor);
                }
                catch
                {
                    Log.Error("Requested Watermark TextColor option {Value} is not valid.", settings.WatermarkTextColor);
                    return ValidationResult.Error($"Requested Watermark TextColor option {settings.WatermarkTextColor} is not valid.");
                }

            }

            return ValidationResult.Success();
        }

        /// <summary>
        /// All three spellings are offered only when the PddToIppKeyword result is one of the IPP
        /// print sources, compared case-insensitively. Otherwise the raw text is the only
        /// candidate.
        /// </summary>
        protected override object[] JobInputBinOptions(Settings settings)
        {
            var ippInputBin = settings.InputBin.PddToIppKeyword();
            if (!Evritro.Printing.Ipp.Constants.IppPrintSources.Contains(ippInputBin, StringComparer.OrdinalIgnoreCase))
            {
                return new object[] {settings.InputBin};
            }
            return new object[] {settings.InputBin, ippInputBin, settings.InputBin.Ppdize()};
        }

        /// <summary>
        /// Media type always gets the raw text, its IPP keyword and its Ppdize form, with no check
        /// against a known list.
        /// </summary>
        protected override object[] PageMediaTypeOptions(Settings settings)
        {
            var ippKeyword = settings.PageMediaType.PddToIppKeyword();
            return new object[] {settings.PageMediaType, ippKeyword, settings.PageMediaType.Ppdize()};
        }

        protected override object[] StaplingOptions(Settings settings)
        {
            // A System.Printing Stapling name (case-insensitive) passes on as the enum name.
            // Anything else is treated as an IPP finishing.
            if (Enum.TryParse(settings.Stapling, true, out Stapling stapling))
            {
                return new object[] {stapling.ToString(), };
            }
            return IppFinishingOptions<IppFinishings>("JobStapleAllDocuments", settings.Stapling, 
                f => f is IppFinishings.Staple or IppFinishings.SaddleStitch or >= IppFinishings.StapleTopLeft and <= IppFinishings.StapleBottomRight 
                     || f is >= IppFinishings.StapleDualLeft and <= IppFinishings.StapleTripleBottom);
        }

        /// <summary>
        /// A value naming an IppFinishings member yields three candidates: the text as typed, the
        /// enum name and its PPD keyword. Otherwise the text is treated as a PPD keyword and
        /// checked against T with the predicate. The name lookup always targets IppFinishings, and
        /// T and the predicate serve only the PPD check.
        /// </summary>
        object[] IppFinishingOptions<T>(string featureName, string featureOption, Func<T, bool> predicate)
        {
            if (EnumExtensions.TryGetEnumFromName(featureOption, out IppFinishings value))
            {
                var ppdKeyword = value.GetPpdKeyword();
                Log.Debug("{featureName}: Requested IPP attribute {IppKeyword} converted to {PpdKeyword}", featureName, featureOption, ppdKeyword);
                return new object[] {featureOption, value.ToString(), ppdKeyword};
            }

            // A failed PPD check only logs, and the raw text is still returned as the single
            // candidate.
            if (!TryGetEnumFromPddKeyword<T>(featureOption, predicate, out _))
            {
                Log.Error("Requested {FeatureName} option {FeatureOption} is not valid PPD keyword", featureName, featureOption);
            }
            return new object[] {featureOption};
        }
        
        /// <summary>
        /// Returns success for a null value. Otherwise it reads the inclusive MinValue and MaxValue
        /// of the named ParameterDef. With 0 and 359, a value of 359 passes and 360 fails. A
        /// missing definition throws NotSupportedException instead of returning an error result.
        /// </summary>
        protected ValidationResult ValidateWatermarkParameterDefInteger(XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager, string parameterDef, int? value)
        {
            int Value(string parameterName)
            {
                // substring-after(@name,':') drops the name's prefix, so ns:PageWatermarkTextAngle
                // matches. A name without a colon yields an empty string and never matches.
                var parameterDefinition = $"//psf:ParameterDef[substring-after(@name,':')='{parameterDef}']/psf:Property[substring-after(@name,':')='{parameterName}']/psf:Value";
                var node = xmlDocument.SelectSingleNode(parameterDefinition, xmlNamespaceManager);
                if (node is null)
                {
                    throw new NotSupportedException($"Required parameter definition '{parameterDef}/{parameterName}' not found.");                    
                }
                return Convert.ToInt32(node.InnerText);
            }
            
            if (value == null)
                return ValidationResult.Success();
            var minValue = Value("MinValue");
            var maxValue = Value("MaxValue");
            if (value >= minValue && value <= maxValue)
            {
                return ValidationResult.Success();
            }
            Log.Error("Requested Watermark TextAngle option {Value} is not in range ({Min}, {Max})", value, minValue, maxValue);
            return ValidationResult.Error($"Requested Watermark TextAngle option {value} is not in range ({minValue}, {maxValue})");
        }

        protected override void ApplyOptions(XmlDocument xmlDocument, Settings settings)
        {
            var xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);

            // The invariant culture writes -45 as plain -45, whatever the current culture's number
            // format.
            void SetInteger(string parameterDef, int value)
            {
                SetValue(parameterDef, value.ToString(CultureInfo.InvariantCulture), "integer");
            }

            // ChangesMade is set only when a ParameterInit is created or the stored text differs.
            // Identical text returns early.
            void SetValue(string parameterDef, string value, string xsiType)
            {
                var parameterInit = $"//psf:ParameterInit[substring-after(@name,':')='{parameterDef}']/psf:Value";
                var node = xmlDocument.SelectSingleNode(parameterInit, xmlNamespaceManager);
                if (node is null)
                {
                    // New ParameterInit elements go directly under the root. The query then runs
                    // again so that node points at the freshly added Value.
                    var parameterInitNode = AddSchemaElementWithNameAttr(xmlDocument, xmlDocument.DocumentElement, "ParameterInit", parameterDef);
                    var valueNode = AddSchemaElementWithNameAttr(xmlDocument, parameterInitNode, "Value");
                    SetXsiTypeAttr(xmlDocument, valueNode, xsiType);
                    node = xmlDocument.SelectSingleNode(parameterInit, xmlNamespaceManager);
                }
                else
                {
                    if (node.InnerText == value)
                        return;
                }
                ChangesMade = true;
                // InnerText stores the value as literal text rather than parsing it as markup.
                node!.InnerText = value;
            }

            // The local functions above capture this manager and query with the psf prefix, so it
            // must be registered before the first SetValue call.
            xmlNamespaceManager.AddNamespace(xmlDocument.DocumentElement!.Prefix, xmlDocument.DocumentElement!.NamespaceURI);

            if (!string.IsNullOrWhiteSpace(settings.WatermarkText))
            {
                SetValue("PageWatermarkTextText", settings.WatermarkText, "string");
            }
            if (!string.IsNullOrWhiteSpace(settings.WatermarkTextColor))
            {
                SetValue("PageWatermarkTextColor", settings.WatermarkTextColor, "string");
            }
            if (settings.WatermarkTextFontSize.HasValue)
            {
                SetInteger("PageWatermarkTextFontSize", settings.WatermarkTextFontSize.Value);
            }
            if (settings.WatermarkTextAngle.HasValue)
            {
                SetInteger("PageWatermarkTextAngle", settings.WatermarkTextAngle.Value);
            }

            // The watermark parameters are written before the base class applies its options to
            // the same document.
            base.ApplyOptions(xmlDocument, settings);
        }
    }
}
