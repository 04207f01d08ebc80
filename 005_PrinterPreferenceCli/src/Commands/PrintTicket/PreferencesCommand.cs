/*
 * Builds a printer's default print settings from command-line options and commits them to a print
 * queue. Validate runs first: it checks `--init` and matches the string-valued input bin, media
 * type and stapling options against the device's capabilities XML. It records each match in the
 * settings' ValidatedFeatures. Execute then builds a ticket, either empty or converted from the
 * driver's default DEVMODE, and sets the typed properties on it. It then edits the ticket's XML
 * for media size and the validated features, merges the result with the queue's current ticket and
 * commits it. ChangesMade is raised whenever an edit actually alters the ticket.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Printing;
using System.Printing.Interop;
using System.Xml;

using PrinterPreferenceCli.Commands;

using Serilog;

using Spectre.Console;
using Spectre.Console.Cli;

namespace PrinterPreferenceCli.Commands.PrintTicket;

using PrintTicket = System.Printing.PrintTicket;
using ValidationResult = Spectre.Console.ValidationResult;

/// <summary>
/// Non-generic command that closes the generic base over its own Settings type.
/// </summary>
public class PreferencesCommand : PreferencesCommand<PreferencesCommand.Settings>
{
    /// <summary>
    /// Each option is nullable, so an option left off the command line stays null and leaves that
    /// part of the ticket unchanged.
    /// </summary>
    public class Settings : QueueCommandSettings
    {
        /// <summary>
        /// Only "driver" (any case) or a blank value passes Validate; anything else is rejected
        /// before Execute runs.
        /// </summary>
        [CommandOption("--init")]
        [Description("Initialize printer preferences using configuration.")]
        public string? Initialize { get; set; }

        [CommandOption("--collation")]
        [Description("Sets a value indicating whether the printer collates its output.")]
        public Collation? Collation { get; set; }

        [CommandOption("--copies")]
        [Description("Sets the number of copies for the print job.")]
        public int? Copies { get; set; }

        [CommandOption("--duplex")]
        [Description("Sets a value indicating what kind of two-sided printing, if any, the printer uses for the print job.")]
        public Duplexing? Duplexing { get; set; }

        /// <summary>
        /// Given as text and parsed into the InputBin enum during validation, then matched against
        /// the device's capabilities instead of being set as a typed property.
        /// </summary>
        [CommandOption("--input-bin")]
        [Description("Sets a value indicating what input bin (paper tray) to use.")]
        public string? InputBin { get; set; }

        [CommandOption("--output-color")]
        [Description("Sets a value indicating how the printer handles content that has color or shades of gray.")]
        public OutputColor? OutputColor { get; set; }

        [CommandOption("--output-quality")]
        [Description("Sets a value indicating the quality of output for the print job.")]
        public OutputQuality? OutputQuality { get; set; }

        [CommandOption("--page-borderless")]
        [Description("Sets a value indicating whether the device prints content to the edge of the media or leaves an unprinted margin around the edge.")]
        public PageBorderless? PageBorderless { get; set; }

        /// <summary>
        /// Not checked in Validate; Execute matches it case-insensitively against each capability
        /// option's display name or the part of its name after the colon.
        /// </summary>
        [CommandOption("--page-media-size")]
        [Description("Sets the page size for the paper (or other media) that a printer uses for a print job.")]
        public string? PageMediaSize { get; set; }

        [CommandOption("--page-media-type")]
        [Description("Sets a value indicating what sort of paper or media the printer uses for the print job.")]
        public string? PageMediaType { get; set; }

        [CommandOption("--page-order")]
        [Description("Sets a value indicating whether the printer prints multiple pages back-to-front or front-to-back.")]
        public PageOrder? PageOrder { get; set; }

        [CommandOption("--page-orientation")]
        [Description("Sets a value indicating how the page content is oriented for printing.")]
        public PageOrientation? PageOrientation { get; set; }

        [CommandOption("--pages-per-sheet")]
        [Description("Sets the number of pages that print on each printed side of a sheet of paper.")]
        public int? PagesPerSheet { get; set; }

        [CommandOption("--pages-per-sheet-direction")]
        [Description("Sets a value indicating how a printer arranges multiple pages that print on each side of a sheet of paper.")]
        public PagesPerSheetDirection? PagesPerSheetDirection { get; set; }

        [CommandOption("--stapling")]
        [Description("Sets a value indicating whether, and where, a printer staples multiple pages.")]
        public string? Stapling { get; set; }

        /// <summary>
        /// Filled by Validate with feature name to full qualified option name, and read by Execute,
        /// so Validate must run first on the same settings instance. Keys ignore case.
        /// </summary>
        internal Dictionary<string, string> ValidatedFeatures { get; } =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}

/// <summary>
/// Generic so derived commands can bring extended settings and override the virtual Apply and
/// option hooks.
/// </summary>
public abstract class PreferencesCommand<TSettings> : QueueCommand<TSettings>
    where TSettings : PreferencesCommand.Settings
{
    /// <inheritdoc />
    public override ValidationResult Validate(CommandContext context, TSettings settings)
    {
        // Queue-level checks run first; any failure there stops all later capability lookups.
        ValidationResult result = base.Validate(context, settings);

        if (!result.Successful)
        {
            return result;
        }

        // A blank value means no initialization; only the word "driver" is accepted otherwise.
        if (!string.IsNullOrWhiteSpace(settings.Initialize) &&
            !StringComparer.OrdinalIgnoreCase.Equals(settings.Initialize, "driver"))
        {
            Log.Error("Requested initialization {Initialize} is not valid.", settings.Initialize);
            return ValidationResult.Error($"Requested initialization '{settings.Initialize}' is not valid.");
        }

        // A single capabilities document and namespace manager serve all three feature checks
        // below. The manager binds the root element's own prefix, so the psf: queries only resolve
        // when the root uses that prefix.
        XmlDocument xmlDocument = GetPrintCapabilities();
        XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
        xmlNamespaceManager.AddNamespace(xmlDocument.DocumentElement!.Prefix, xmlDocument.DocumentElement.NamespaceURI);

        if (!string.IsNullOrWhiteSpace(settings.InputBin))
        {
            result = ValidateFeatureOption(
                xmlDocument, xmlNamespaceManager, settings, "JobInputBin",
                () => JobInputBinOptions(settings));

            if (!result.Successful)
            {
                return result;
            }
        }

        if (!string.IsNullOrWhiteSpace(settings.PageMediaType))
        {
            result = ValidateFeatureOption(
                xmlDocument, xmlNamespaceManager, settings, "PageMediaType",
                () => PageMediaTypeOptions(settings));
            if (!result.Successful)
            {
                return result;
            }
        }

        if (!string.IsNullOrWhiteSpace(settings.Stapling))
        {
            result = ValidateFeatureOption(
                xmlDocument, xmlNamespaceManager, settings, "JobStapleAllDocuments",
                () => StaplingOptions(settings));
            if (!result.Successful)
            {
                return result;
            }
        }

        return ValidationResult.Success();
    }

    /// <summary>
    /// Asks the delegate for candidate option names and tries them in order. For each one it looks
    /// for a capability Option whose name after the colon equals the candidate, inside a Feature
    /// whose name after the colon equals featureName. The first hit stores the Option's full name
    /// attribute and succeeds. Example: `--input-bin manual` gives candidate "Manual"; if the
    /// capabilities hold an option named with a prefix and ":Manual", that full name is stored
    /// under "JobInputBin".
    /// </summary>
    protected ValidationResult ValidateFeatureOption(
        XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager, TSettings settings, string featureName,
        Func<object[]> featureOptions)
    {
        var candidateOptions = featureOptions();

        foreach (object option in candidateOptions)
        {
            XmlNode? optionNode = xmlDocument.SelectSingleNode(
                $"//psf:Feature[substring-after(@name,':')='{featureName}']/psf:Option[substring-after(@name,':')='{option}']",
                xmlNamespaceManager);

            if (optionNode is not null)
            {
                // Add throws if the key is already present; each feature is checked at most once
                // per Validate call.
                settings.ValidatedFeatures.Add(featureName, optionNode.Attributes!["name"].Value!);

                return ValidationResult.Success();
            }
        }

        // An unparseable value yields no candidates, so the error message then shows no option at
        // all.
        object? requestedOption = candidateOptions.Length > 0 ? candidateOptions[0] : null;

        Log.Error("Requested {FeatureName} option {FeatureOption} is not valid", featureName, requestedOption);

        return ValidationResult.Error($"Requested {featureName} option {requestedOption} is not valid.");
    }

    /// <summary>
    /// TryParse also accepts a number that maps to an enum member, and ToString then yields that
    /// member's name.
    /// </summary>
    protected virtual object[] JobInputBinOptions(TSettings settings)
    {
        // The parse ignores case, and the enum name it yields is passed on, since the XPath
        // comparison is case-sensitive.
        return Enum.TryParse<InputBin>(settings.InputBin, true, out var inputBin)
            ? new object[] { inputBin.ToString() }
            : Array.Empty<object>();
    }

    protected virtual object[] PageMediaTypeOptions(TSettings settings)
    {
        return Enum.TryParse<PageMediaType>(settings.PageMediaType, true, out var pageMediaType)
            ? new object[] { pageMediaType.ToString() }
            : Array.Empty<object>();
    }

    /// <summary>
    /// An empty array here makes ValidateFeatureOption report the stapling value as invalid.
    /// </summary>
    protected virtual object[] StaplingOptions(TSettings settings)
    {
        return Enum.TryParse<Stapling>(settings.Stapling, true, out var stapling) ? new object[] { stapling.ToString() } : Array.Empty<object>();
    }

    public override int Execute(CommandContext context, TSettings settings)
    {
        // Declares nsUri on the root under the first free prefix from prefix plus a four-digit
        // counter. With "ns", it tries ns0000, then ns0001, and so on. It throws once all 1000
        // prefixes are taken.
        string? AddStdNamespaceDeclaration(XmlElement root, string prefix, string nsUri)
        {
            // Try avoiding namespace conflicts - Yeah I know it's ugly!
            for (int i = 0; i < 1000; i++)
            {
                string nsPrefix = prefix + i.ToString(CultureInfo.InvariantCulture).PadLeft(4, '0');

                if (root.Attributes[$"xmlns:{nsPrefix}"] is not null)
                {
                    continue;
                }

                root.SetAttribute($"xmlns:{nsPrefix}", nsUri);

                return nsPrefix;
            }

            throw new InvalidOperationException($"Failed to insert namespace {prefix} <> {nsUri} ");
        }

        // A non-zero code from the queue base command ends the run before any ticket work.
        int result = base.Execute(context, settings);

        if (result != 0)
        {
            return result;
        }

        PrintTicket printTicket = InitializePrintTicket(settings);
        // While subscribed, every ticket property change raises ChangesMade, so each typed setting
        // that alters the ticket is recorded.
        printTicket.PropertyChanged += PrintTicket_PropertyChanged;

        ApplyCollation(printTicket, settings);
        ApplyCopies(printTicket, settings);
        ApplyDuplexing(printTicket, settings);
        ApplyOutputColor(printTicket, settings);
        ApplyOutpuQuality(printTicket, settings);
        ApplyPageBorderless(printTicket, settings);
        ApplyPageOrder(printTicket, settings);
        ApplyPageOrientation(printTicket, settings);
        ApplyPagesPerSheet(printTicket, settings);
        ApplyPagesPerSheetDirection(printTicket, settings);

        // The handler is detached before the XML stage, which sets ChangesMade itself.
        printTicket.PropertyChanged -= PrintTicket_PropertyChanged;

        // The remaining settings are string-based and come from capabilities, so they are written
        // into the ticket's XML instead of through typed properties.
        XmlDocument xmlDocument = printTicket.ToXml();

        AddStdNamespaceDeclaration(
            xmlDocument.DocumentElement!, "ns", "http://schemas.evritro.com/ipp/2019/07/printing");

        ApplyPageMediaSize(xmlDocument, settings);

        // Holds only the features that Validate matched; options left off or not matched never
        // appear here.
        foreach (KeyValuePair<string, string> feature in settings.ValidatedFeatures)
        {
            ApplyFeatureOption(xmlDocument, feature.Key, feature.Value);
        }

        // Derived commands add further XML edits here; the base does nothing.
        ApplyOptions(xmlDocument, settings);

        printTicket = xmlDocument.ToPrintTicket();

        Log.Debug("Delta PrintTicket: {PrintTicket}", printTicket.ToXml().OuterXml);

        // The edited ticket is a delta: merging it over the queue's current ticket keeps settings
        // it does not mention, and the driver-validated result is what gets committed.
        System.Printing.ValidationResult validationResult = Queue.MergeAndValidatePrintTicket(PrintTicket, printTicket);

        return Commit(validationResult.ValidatedPrintTicket, settings);
    }

    /// <summary>
    /// Returns an empty ticket unless `--init driver` was given. In that case the driver's device
    /// capabilities are written into a memory stream through a native provider call. The default
    /// value of PageDevmodeSnapshot is read from that XML, base64-decoded as a DEVMODE and
    /// converted into a ticket of the requested scope.
    /// </summary>
    protected virtual PrintTicket InitializePrintTicket(TSettings settings, PrintTicketScope printTicketScope = PrintTicketScope.JobScope)
    {
        Log.Debug("Initialize print ticket using {Initialize}", settings.Initialize ?? "EMPTY");

        if (!StringComparer.OrdinalIgnoreCase.Equals(settings.Initialize, "driver"))
        {
            return new PrintTicket();
        }

        Log.Debug("Get print device capabilities for '{Queue}'", Queue.Name);
        using var ms = new MemoryStream();
        // ProviderControl captures ms, so the stream must still be open while this call runs; the
        // stream is only read after the call returns.
        NativeMethods.InvokeCustomAction(Queue.Name, ProviderControl);

        // The native writer leaves the stream at its end, so it is rewound before loading.
        ms.Seek(0, SeekOrigin.Begin);
        Log.Debug("Convert print device capabilities into XML document");
        var document = new XmlDocument();
        document.Load(ms);

        Log.Debug("Extract 'PageDevmodeSnapshot' from print device capabilities XML document");
        var xmlNsMgr = new XmlNamespaceManager(document.NameTable);
        xmlNsMgr.AddNamespace(document.DocumentElement!.Prefix, document.DocumentElement.NamespaceURI);

        // Matching by local-name ignores namespace prefixes, so this lookup works whatever
        // prefixes the capabilities document uses.
        XmlNode? snapshot = document.SelectSingleNode(
            "//*[local-name() = 'PageDevmodeSnapshot']/*[local-name() = 'DefaultValue']", xmlNsMgr);

        // A missing node or empty text falls back to an empty ticket instead of failing the
        // command.
        if (string.IsNullOrWhiteSpace(snapshot?.InnerText))
        {
            Log.Error(
                "Failed to extract 'PageDevmodeSnapshot' from print device capabilities XML document, initialize print ticket using 'EMPTY'");
            return new PrintTicket();
        }

        Log.Debug("Convert 'PageDevmodeSnapshot' into print ticket using scope '{PrintTicketScope}'", printTicketScope);
        var devmode = Convert.FromBase64String(snapshot!.InnerText);
        var converter = new PrintTicketConverter(Queue.Name, 1);
        // Set before conversion because a driver-derived ticket differs from the queue's state
        // even if no option is given.
        ChangesMade = true;

        return converter.ConvertDevModeToPrintTicket(devmode, printTicketScope);

        int ProviderControl(IntPtr hProvider)
        {
            return NativeMethods.PTGetPrintDeviceCapabilities(hProvider, null, new ManagedIStream(ms), out _);
        }
    }

    protected virtual void ApplyCollation(PrintTicket printTicket, TSettings settings)
    {
        printTicket.SetIfNotNull(pt => pt.Collation, settings.Collation);
    }

    protected virtual void ApplyCopies(PrintTicket printTicket, TSettings settings)
    {
        printTicket.SetIfNotNull(pt => pt.CopyCount, settings.Copies);
    }

    protected virtual void ApplyDuplexing(PrintTicket printTicket, TSettings settings)
    {
        printTicket.SetIfNotNull(pt => pt.Duplexing, settings.Duplexing);
    }

    protected virtual void ApplyOutputColor(PrintTicket printTicket, TSettings settings)
    {
        printTicket.SetIfNotNull(pt => pt.OutputColor, settings.OutputColor);
    }

    protected virtual void ApplyOutpuQuality(PrintTicket printTicket, TSettings settings)
    {
        printTicket.SetIfNotNull(pt => pt.OutputQuality, settings.OutputQuality);
    }

    protected virtual void ApplyPageBorderless(PrintTicket printTicket, TSettings settings)
    {
        printTicket.SetIfNotNull(pt => pt.PageBorderless, settings.PageBorderless);
    }

    /// <summary>
    /// Copies the chosen capability option for PageMediaSize into the ticket's XML. A match is an
    /// option whose DisplayName value or name after the first colon equals the setting, ignoring
    /// case. Example: "isoa4" matches an option whose name ends in ":ISOA4". Only the first match
    /// is applied; no match is just logged.
    /// </summary>
    protected virtual void ApplyPageMediaSize(XmlDocument xmlDocument, TSettings settings)
    {
        if (string.IsNullOrWhiteSpace(settings.PageMediaSize))
        {
            return;
        }

        // The options are clones, so removing attributes and children below leaves the
        // capabilities document untouched. An option appears once per Property child it has.
        XmlNode?[]? options = GetFeatureOptions("PageMediaSize");

        if (options is null || options.Length == 0)
        {
            Log.Debug("ApplyPageMediaSize no feature options found for PageMediaSize");

            return;
        }

        var xmlNsMgr = new XmlNamespaceManager(xmlDocument.NameTable);
        xmlNsMgr.AddNamespace(xmlDocument.DocumentElement!.Prefix, xmlDocument.DocumentElement.NamespaceURI);

        foreach (XmlNode? node in options)
        {
            var shortName = node!.Attributes!["name"]?.Value?.Split(new[] { ':' }, 2).Last();
            XmlNode? displayNameNode = node!.SelectSingleNode("psf:Property[substring-after(@name,':')='DisplayName']/psf:Value", xmlNsMgr);
            Log.Debug($"ApplyPageMediaSize ({settings.PageMediaSize}) => '{displayNameNode?.InnerText}' || '{shortName}'");

            if (string.IsNullOrWhiteSpace(shortName))
            {
                continue;
            }

            if (!StringComparer.OrdinalIgnoreCase.Equals(settings.PageMediaSize, displayNameNode?.InnerText) &&
                !StringComparer.OrdinalIgnoreCase.Equals(settings.PageMediaSize, shortName))
            {
                continue;
            }

            // The constrained marker and DisplayName property are taken out before the option is
            // copied into the ticket.
            node.Attributes.RemoveNamedItem("constrained");
            if (displayNameNode is not null)
            {
                node.RemoveChild(displayNameNode.ParentNode!);
            }

            XmlNode? optionNode = xmlDocument.SelectSingleNode("//psf:Feature[substring-after(@name,':')='PageMediaSize']/psf:Option", xmlNsMgr);

            // Creates the Feature and Option elements when the ticket has no PageMediaSize option
            // yet, so the next step always has a parent to replace.
            if (optionNode is null)
            {
                AddSchemaElementWithNameAttr(
                    xmlDocument, AddSchemaElementWithNameAttr(
                        xmlDocument, xmlDocument.DocumentElement!,
                        "Feature", "PageMediaSize"), "Option", node.Attributes["name"]?.Value);

                optionNode = xmlDocument.SelectSingleNode(
                    "//psf:Feature[substring-after(@name,':')='PageMediaSize']/psf:Option", xmlNsMgr);
                Log.Debug("Insert PageMediaSize feature option element");
            }

            // Replaces the whole Feature content with the capability option. The markup is parsed
            // in the ticket's context, so its prefixes must be declared there.
            optionNode!.ParentNode!.InnerXml = node.OuterXml;
            ChangesMade = true;

            return;
        }

        Log.Debug("Media Size {MediaSize} is not supported!", settings.PageMediaSize);
    }

    protected virtual void ApplyPageOrder(PrintTicket printTicket, TSettings settings)
    {
        printTicket.SetIfNotNull(pt => pt.PageOrder, settings.PageOrder);
    }

    protected virtual void ApplyPageOrientation(PrintTicket printTicket, TSettings settings)
    {
        printTicket.SetIfNotNull(pt => pt.PageOrientation, settings.PageOrientation);
    }

    protected virtual void ApplyPagesPerSheet(PrintTicket printTicket, TSettings settings)
    {
        printTicket.SetIfNotNull(pt => pt.PagesPerSheet, settings.PagesPerSheet);
    }

    protected virtual void ApplyPagesPerSheetDirection(PrintTicket printTicket, TSettings settings)
    {
        printTicket.SetIfNotNull(pt => pt.PagesPerSheetDirection, settings.PagesPerSheetDirection);
    }

    /// <summary>
    /// Blank names or values are skipped, so only complete validated pairs reach the XML.
    /// </summary>
    protected virtual void ApplyFeatureOption(XmlDocument xmlDocument, string featureName, string featureOption)
    {
        if (string.IsNullOrWhiteSpace(featureName) || string.IsNullOrWhiteSpace(featureOption))
        {
            return;
        }

        SetFeatureOption(xmlDocument, featureName, featureOption);
    }

    protected virtual void ApplyOptions(XmlDocument xmlDocument, TSettings settings)
    {
    }
    /// <summary>
    /// Attached only while typed properties are applied in Execute.
    /// </summary>
    private void PrintTicket_PropertyChanged(
        object? sender, PropertyChangedEventArgs e)
    {
        ChangesMade = true;
    }


    /// <summary>
    /// Reads the capabilities document and returns clones of each Option under the Feature named
    /// with the literal psk: prefix. Options with no Property child are not returned.
    /// </summary>
    private XmlNode?[]? GetFeatureOptions(string feature)
    {
        XmlDocument xmlDocument = GetPrintCapabilities();

        var xmlNsMgr = new XmlNamespaceManager(xmlDocument.NameTable);
        xmlNsMgr.AddNamespace(xmlDocument.DocumentElement!.Prefix, xmlDocument.DocumentElement.NamespaceURI);

        var xmlNodeList = xmlDocument.SelectNodes($"//psf:Feature[@name='psk:{feature}']/psf:Option/psf:Property", xmlNsMgr);

        // Null comes back only if SelectNodes returns null; an absent feature gives an empty
        // array.
        return xmlNodeList?.OfType<XmlNode>().Select(n => n.ParentNode!.Clone()).ToArray();
    }

    /// <summary>
    /// Sets the name attribute of the first Option under the matching Feature to featureOption.
    /// Missing elements are created first, with an empty name. ChangesMade is raised only when the
    /// stored value differs.
    /// </summary>
    private void SetFeatureOption(XmlDocument xmlDocument, string featureName, string featureOption)
    {
        if (string.IsNullOrWhiteSpace(featureOption))
        {
            return;
        }

        var xmlNsMgr = new XmlNamespaceManager(xmlDocument.NameTable);
        xmlNsMgr.AddNamespace(xmlDocument.DocumentElement!.Prefix, xmlDocument.DocumentElement.NamespaceURI);

        XmlNode? optionValueAttr = xmlDocument.SelectSingleNode(
            $"//psf:Feature[substring-after(@name,':')='{featureName}']/psf:Option/@name", xmlNsMgr);

        if (optionValueAttr is null)
        {
            AddSchemaElementWithNameAttr(
                xmlDocument, AddSchemaElementWithNameAttr(
                    xmlDocument, xmlDocument.DocumentElement, "Feature",
                    $"{featureName}"), "Option", null).SetAttribute("name", "", "");

            optionValueAttr = xmlDocument.SelectSingleNode(
                $"//psf:Feature[substring-after(@name,':')='{featureName}']/psf:Option/@name", xmlNsMgr);
        }
        else if (optionValueAttr.InnerXml == featureOption)
        {
            // Nothing to change => exit!
            return;
        }

        ChangesMade = true;
        // Setting InnerXml on an attribute node replaces its value with the full qualified option
        // name recorded by Validate.
        optionValueAttr!.InnerXml = featureOption;
    }

#pragma warning disable CA1822

    /// <summary>
    /// Creates an element in the print schema framework namespace using the prefix the root already
    /// declares for it. When nameAttr is given, it sets the name attribute to a qualified name in
    /// the keywords namespace. It appends the element to parent and returns it so calls can be
    /// nested.
    /// </summary>
    protected XmlElement AddSchemaElementWithNameAttr(
        XmlDocument xmlDocument, XmlElement parent, string schemaTag, string? nameAttr = null)
    {
        string psfNsPrefix = xmlDocument.DocumentElement!.GetPrefixOfNamespace("http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework")!;
        var xml = xmlDocument.CreateElement(
            psfNsPrefix, schemaTag, "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework");

        if (nameAttr is not null)
        {
            xml.SetAttribute(
                "name", "",
                XmlDocQName.GetQName(
                    xmlDocument, "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords",
                    nameAttr));
        }

        return (XmlElement)parent.AppendChild(xml)!;
    }

    /// <summary>
    /// Sets xsi:type on a value element to a qualified name in the XML Schema namespace, resolved
    /// through the document.
    /// </summary>
    public static void SetXsiTypeAttr(XmlDocument xmlDocument, XmlElement valueElement, string xsiType)
    {
        valueElement.SetAttribute(
            "type", "http://www.w3.org/2001/XMLSchema-instance",
            XmlDocQName.GetQName(xmlDocument, "http://www.w3.org/2001/XMLSchema", xsiType));
    }

#pragma warning restore CA1822
}
