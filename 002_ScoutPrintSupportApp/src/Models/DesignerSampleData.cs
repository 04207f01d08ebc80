using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ScoutPrintSupportApp.Models
{
    /// <summary>
    /// The view model shown before a print-support session hands in a real ticket (the designer and the unpackaged
    /// start): the standard groups over a sample ticket kept in memory.
    /// </summary>
    public class DesignerSampleData : MainViewModel
    {
        public DesignerSampleData()
            : base(new SampleTicketHolder(), PrintFeatureGroupBuilder.Instance)
        {
        }

        private class SampleTicketHolder : IPrintTicketHolder
        {
            private readonly Dictionary<string, string[]> _options = new()
            {
                ["psk:PageOutputColor"] = ["psk:Color", "psk:Grayscale"],
                ["psk:JobDuplexAllDocumentsContiguously"] = ["psk:OneSided", "psk:TwoSidedLongEdge", "psk:TwoSidedShortEdge"],
                ["psk:PageMediaSize"] = ["psk:ISOA4", "psk:NorthAmericaLetter", "psk:ISOA3"],
                ["psk:PageOrientation"] = ["psk:Portrait", "psk:Landscape"],
                ["psk:JobInputBin"] = ["psk:AutoSelect", "psk:Manual"],
                ["psk:PageMediaType"] = ["psk:AutoSelect", "psk:Plain"],
                ["psk:PageOutputQuality"] = ["psk:Normal", "psk:High"],
                ["psk:DocumentCollate"] = ["psk:Collated", "psk:Uncollated"],
            };

            private readonly Dictionary<string, string> _selected = new();
            private int _copies = 1;

            public PrintFeatureAsOptions GetFeatureAsOptions(string qualifiedName, IDisplayNameProvider displayNameProvider = null)
            {
                if (!_options.TryGetValue(qualifiedName, out var names))
                {
                    return null;
                }

                var feature = Namespaces.Resolve(qualifiedName).Item1;
                var options = names
                    .Select(n => (IPrintOption)new PrintOption(n, DisplayNameProvider.Instance.GetDisplayName(Namespaces.Resolve(n).Item1, feature)))
                    .ToList();
                var selected = _selected.TryGetValue(qualifiedName, out var name) ? name : names[0];
                return new PrintFeatureAsOptions(options, options.First(o => o.Name == selected));
            }

            public PrintFeatureAsCounter GetFeatureAsCounter(string qualifiedName) =>
                qualifiedName == "psk:JobCopiesAllDocuments" ? new PrintFeatureAsCounter(1, 999, _copies) : null;

            public Task CommitChangesAsync(IEnumerable<IPrintFeatureGroup> featureGroups)
            {
                foreach (var feature in featureGroups.SelectMany(g => g.PrintFeatures).Where(f => f.IsChanged))
                {
                    switch (feature)
                    {
                        case IPrintFeatureCounter counter:
                            _copies = counter.Value ?? _copies;
                            break;
                        case IPrintFeatureBoolean boolean when boolean.Value.HasValue:
                            _selected[feature.Name] = "psk:" + boolean.GetUnderlyingOptionName();
                            break;
                        case IPrintFeatureOptions options when options.SelectedOption != null:
                            _selected[feature.Name] = options.SelectedOption.Name;
                            break;
                    }
                }

                return Task.CompletedTask;
            }
        }
    }
}
