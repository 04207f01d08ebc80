using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SecurePullPrint.Service.Windows.IppPrintPreference;
using Xunit;

namespace SecurePullPrint.Service.Windows.Tests
{
    public class PrintTicketDomTests
    {
        private const string Capabilities = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<psf:PrintCapabilities xmlns:psf=""http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework""
  xmlns:psk=""http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords""
  xmlns:ipp=""http://schemas.microsoft.com/windows/2018/04/printing/printschemakeywords/Ipp"" version=""1"">
  <psf:Feature name=""psk:JobInputBin"">
    <psf:Option name=""psk:AutoSelect"" />
    <psf:Option name=""ipp:Tray2"" />
  </psf:Feature>
  <psf:Feature name=""psk:JobOutputBin"">
    <psf:Option name=""ipp:Auto"" />
  </psf:Feature>
</psf:PrintCapabilities>";

        private static Dictionary<string, string> TicketOptions(IReadOnlyDictionary<string, string> defaults)
        {
            var dom = PrintTicketDom.CreatePrintTicketDom(new PrintCapabilities(XDocument.Parse(Capabilities)), defaults);
            XNamespace psf = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";
            return dom.Root.Elements(psf + "Feature").ToDictionary(f => (string)f.Attribute("name"), f => (string)f.Element(psf + "Option").Attribute("name"));
        }

        [Fact]
        public void IppDefaultsBecomeTicketFeatures_OnlyWhereTheQueueSupportsThem()
        {
            var options = TicketOptions(new Dictionary<string, string> { ["media-source-default"] = "tray-2", ["staple-default"] = "top-left" });

            Assert.Equal("psk:Collated", options["psk:DocumentCollate"]);
            Assert.Equal("ipp:Tray2", options["psk:JobInputBin"]);
            Assert.Equal("ipp:Auto", options["psk:JobOutputBin"]);
            Assert.False(options.ContainsKey("psk:JobStapleAllDocuments")); // not in the capabilities
            Assert.False(options.ContainsKey("psk:PageMediaType"));
        }

        [Fact]
        public void OptionWithoutName_LeavesTheOtherOptionsUsable()
        {
            var capabilities = new PrintCapabilities(XDocument.Parse(Capabilities.Replace(@"<psf:Option name=""ipp:Auto"" />", @"<psf:Option /><psf:Option name=""ipp:Auto"" />")));
            Assert.True(capabilities.GetPrintFeature(PrintSchema.Psk + "JobOutputBin").IsOptionSupported(PrintSchema.Ipp + "Auto"));
        }

        [Fact]
        public void UnknownOrUnsupportedValues_FallBackToTheDefaultOption()
        {
            Assert.Equal("psk:AutoSelect", TicketOptions(new Dictionary<string, string> { ["media-source-default"] = "tray-11" })["psk:JobInputBin"]);
            Assert.False(TicketOptions(new Dictionary<string, string> { ["media-source-default"] = "tray-3" }).ContainsKey("psk:JobInputBin"));
        }
    }
}
