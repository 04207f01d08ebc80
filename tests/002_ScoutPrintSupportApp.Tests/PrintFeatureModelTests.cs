using ScoutPrintSupportApp.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ScoutPrintSupportApp.Tests
{
    public class PrintFeatureModelTests
    {
        private class FakeTicketHolder : IPrintTicketHolder
        {
            public readonly Dictionary<string, PrintFeatureAsOptions> Options = new();
            public readonly Dictionary<string, PrintFeatureAsCounter> Counters = new();
            public List<IPrintFeature> Committed;

            public PrintFeatureAsOptions GetFeatureAsOptions(string qualifiedName, IDisplayNameProvider displayNameProvider = null) =>
                Options.TryGetValue(qualifiedName, out var o) ? o : null;

            public PrintFeatureAsCounter GetFeatureAsCounter(string qualifiedName) =>
                Counters.TryGetValue(qualifiedName, out var c) ? c : null;

            public Task CommitChangesAsync(IEnumerable<IPrintFeatureGroup> featureGroups)
            {
                Committed = featureGroups.SelectMany(g => g.PrintFeatures).Where(f => f.IsChanged).ToList();
                return Task.CompletedTask;
            }
        }

        private static PrintFeatureAsOptions Options(string selected, params string[] names)
        {
            var options = names.Select(n => (IPrintOption)new PrintOption(n)).ToList();
            return new PrintFeatureAsOptions(options, options.FirstOrDefault(o => o.Name == selected));
        }

        [Fact]
        public async Task GroupsAreBuiltFromTheTicketAndOnlyEditsAreCommitted()
        {
            var holder = new FakeTicketHolder();
            holder.Counters["psk:JobCopiesAllDocuments"] = new PrintFeatureAsCounter(1, 99, 2);
            holder.Options["psk:PageOutputColor"] = Options("psk:Grayscale", "psk:Color", "psk:Grayscale");
            holder.Options["psk:PageMediaSize"] = Options("psk:ISOA4", "psk:ISOA4", "psk:ISOA3");

            var model = new MainViewModel(holder, PrintFeatureGroupBuilder.Instance);

            Assert.Equal(new[] { "Standard", "Media & Quality", "Paper Handling", "Finishing" }, model.PrintFeaturesGroups.Select(g => g.GroupName));
            Assert.Equal(13, model.PrintFeaturesGroups.Sum(g => g.PrintFeatures.Count));
            var features = model.PrintFeaturesGroups.SelectMany(g => g.PrintFeatures).ToDictionary(f => f.Name);

            var copies = (IPrintFeatureCounter)features["psk:JobCopiesAllDocuments"];
            Assert.Equal((1, 99, 2), (copies.Min.Value, copies.Max.Value, copies.Value.Value));
            var color = (IPrintFeatureBoolean)features["psk:PageOutputColor"];
            Assert.False(color.Value);
            Assert.True(color.IsEnabled);
            Assert.False(features["psk:JobHolePunch"].IsEnabled);
            Assert.All(features.Values, f => Assert.False(f.IsChanged));

            var size = (IPrintFeatureOptions)features["psk:PageMediaSize"];
            size.SelectedOption = size.PrintOptions.Last();
            color.Value = true;
            await model.CommitChangesAsync();

            Assert.Equal(new[] { "psk:PageOutputColor", "psk:PageMediaSize" }, holder.Committed.Select(f => f.Name));
            Assert.Equal("Color", color.GetUnderlyingOptionName());
        }

        [Fact]
        public void ToggleIsDisabledUnlessBothOptionsAreOffered()
        {
            var holder = new FakeTicketHolder();
            holder.Options["psk:DocumentCollate"] = Options("psk:Collated", "psk:Collated");

            var collate = new PrintFeatureBoolean("psk:DocumentCollate", "Collate", holder, OptionPredicate.CollateOptionPredicate);

            Assert.True(collate.Value);
            Assert.False(collate.IsEnabled);
        }

        [Fact]
        public void ErrorDisablesTheGroupsUntilCleared()
        {
            var model = new MainViewModel(new FakeTicketHolder(), null);

            model.ResetError("failed", new System.Exception("detail"));
            Assert.False(model.IsGroupsPresenterEnabled);
            Assert.Equal("detail", model.ErrorDetail);

            model.ResetError(null, null);
            Assert.True(model.IsGroupsPresenterEnabled);
        }

        [Fact]
        public void NamespacesResolveSplitsAtTheLastColon()
        {
            Assert.Equal(("Color", Namespaces.Psk), Namespaces.Resolve("psk:Color"));
            Assert.Equal(("Color", null), Namespaces.Resolve("Color"));
            Assert.Equal(("Name", "other"), Namespaces.Resolve("other:Name"));
        }

        [Fact]
        public void ColorPredicateDecidesByNameThenByAvailableOptions()
        {
            var predicate = OptionPredicate.ColorOptionPredicate;
            Assert.True(predicate.IsTrue("psk:Color", []));
            Assert.False(predicate.IsTrue("psk:Grayscale", []));
            Assert.True(predicate.IsTrue("psk:AutoSelect", ["psk:AutoSelect", "psk:Color"]));
            Assert.False(predicate.IsTrue("psk:AutoSelect", ["psk:AutoSelect", "psk:Monochrome"]));
            Assert.Null(OptionPredicate.CollateOptionPredicate.IsTrue("psk:Other", []));
            Assert.Null(predicate.IsTrue(null, []));
        }

        [Fact]
        public void DisplayNamesPreferTheFeatureQualifiedKey()
        {
            var provider = DisplayNameProvider.Instance;
            Assert.Equal("A4", provider.GetDisplayName("isoa4"));
            Assert.Equal("Letterhead", provider.GetDisplayName("StationeryLetterhead", "PageMediaType"));
            Assert.Null(provider.GetDisplayName("Unknown"));
        }
    }
}
