using System.Linq;
using System.Threading.Tasks;
using FendeNorDriverUI.Models;
using FendeNorDriverUI.PrinterExtensionLibrary;
using Xunit;

namespace FendeNorDriverUI.Tests
{
    public class PrinterPreferenceTests
    {
        private readonly SampleTicket _com = new SampleTicket();
        private readonly IPrintSchemaTicket _ticket;

        public PrinterPreferenceTests()
        {
            _ticket = new PrintSchemaTicket(_com);
        }

        [Fact]
        public async Task PreferencesAreBuiltFromTheTicketAndCommitted()
        {
            var preferences = _ticket.CreatePrinterPreferences();

            Assert.IsType<PrinterPreferenceFeaturePageOutputColor>(preferences["PageOutputColor"]);
            Assert.IsType<GenericPrinterPreferenceFeature>(preferences["PageMediaSize"]);
            Assert.False(preferences.ContainsKey("JobInputBin"));
            var groups = PrinterPreferences.Groups(preferences);
            Assert.Equal(new[] { "Standard", "PaperHandling", "PageWatermark" }, groups.Select(g => g.Name));

            var size = (PrinterPreferenceFeature)preferences["PageMediaSize"];
            Assert.Equal("ISOA4", size.SelectedOption.Name);
            Assert.Equal("PageMediaSize.ISOA3", ((WrappedPrintSchemaOption)size.Options[1]).LocalizationKey);
            size.SelectedOption = size.Options[1];
            Assert.Equal("ISOA3", _com.Features["PageMediaSize"].SelectedOption.Name);

            var collate = (PrinterPreferenceFeature)preferences["DocumentCollate"];
            Assert.False(collate.IsChecked);
            collate.IsChecked = true;
            Assert.Equal("Collated", _com.Features["DocumentCollate"].SelectedOption.Name);

            var copies = (PrinterPreferenceCounter)preferences["JobCopiesAllDocuments"];
            copies.Value = 3;
            Assert.Equal((3u, 1u, 99u), (_com.JobCopiesAllDocuments, copies.Min, copies.Max));

            Assert.True(await _ticket.CommitAsync() >= 0);
            Assert.True(_com.Committed);
        }

        [Fact]
        public void WatermarkSettingsAreEnabledOnlyWhileTheWatermarkIsOn()
        {
            var group = PrinterPreferences.Groups(_ticket.CreatePrinterPreferences()).Single(g => g.Name == "PageWatermark");
            var toggle = (PrinterPreferencePageWatermark)group.PrinterPreferences.Single(p => p.Name == "PageWatermark");
            var others = group.PrinterPreferences.Where(p => p != toggle).ToList();

            Assert.Equal(4, others.Count);
            Assert.True(toggle.IsChecked);
            Assert.All(others, p => Assert.True(p.IsEnabled));

            toggle.IsChecked = false;
            Assert.Equal("None", _com.Features["PageWatermark"].SelectedOption.Name);
            Assert.All(others, p => Assert.False(p.IsEnabled));
            Assert.True(toggle.IsEnabled);

            toggle.IsChecked = true;
            Assert.All(others, p => Assert.True(p.IsEnabled));
        }

        [Fact]
        public void WatermarkTextIsChosenFromTheFixedList()
        {
            var text = new PrinterPreferencePageWatermarkTextText(_ticket, _ticket.GetCapabilities());

            Assert.Equal(new[] { "USERNAME", "CONFIDENTIAL", "COPY", "DRAFT", "ORIGINAL", "SAMPLE", "URGENT" }, text.Options.Select(o => o.DisplayName));
            Assert.Equal("CONFIDENTIAL", text.SelectedOption.DisplayName);

            text.SelectedOption = text.Options.Single(o => o.Name == "Draft");
            Assert.Equal("DRAFT", _com.Parameters["PageWatermarkTextText"].Value);
        }

        [Fact]
        public void TransparencyIsTheAlphaChannelInPercent()
        {
            var color = new PrinterPreferencePageWatermarkTextColor(_ticket, _ticket.GetCapabilities());
            Assert.Equal(46u, color.Value); // 0x77 = 119 of 255

            color.Value = 50;
            Assert.Equal("#7FFFDAB9", _com.Parameters["PageWatermarkTextColor"].Value);

            _com.Parameters["PageWatermarkTextColor"].Value = "#102030";
            Assert.Equal(100u, new PrinterPreferencePageWatermarkTextColor(_ticket, _ticket.GetCapabilities()).Value);

            _com.Parameters.Remove("PageWatermarkTextColor");
            var missing = new PrinterPreferencePageWatermarkTextColor(_ticket, _ticket.GetCapabilities());
            missing.Value = 20;
            Assert.Equal(50u, missing.Value);
        }

        [Fact]
        public void FontSizeAndAngleUseTheDefinitionRangesAndDefaults()
        {
            var size = new PrinterPreferencePageWatermarkFontSize(_ticket, _ticket.GetCapabilities());
            var angle = new PrinterPreferencePageWatermarkTextAngle(_ticket, _ticket.GetCapabilities());
            Assert.Equal((96u, 8u, 200u), (size.Value, size.Min, size.Max));
            Assert.Equal((300u, 0u, 359u), (angle.Value, angle.Min, angle.Max));

            angle.Value = 45;
            Assert.Equal(45, _com.Parameters["PageWatermarkTextAngle"].Value);

            _com.Parameters.Remove("PageWatermarkTextFontSize");
            var missing = new PrinterPreferencePageWatermarkFontSize(_ticket, _ticket.GetCapabilities());
            missing.Value = 20;
            Assert.Equal(96u, missing.Value);
        }
    }
}
