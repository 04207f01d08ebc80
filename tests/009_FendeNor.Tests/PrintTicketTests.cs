using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Evritro.CoreLibrary.Extensions;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute.Value;
using Evritro.Printing.Ipp.Formatters.Protocol;
using Evritro.Printing.Ipp.Message;
using FendeNor.Library.Helpers.PrintTicket;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace FendeNor.Library.Helpers.Tests
{
    /// <summary>
    /// The parts of the ticket that are read from its XML (finishing options, custom IPP features).
    /// </summary>
    public class PrintTicketTests
    {
        private static IppPrintTicket Ticket(string features) => new IppPrintTicket(Encoding.UTF8.GetBytes(
            "<psf:PrintTicket xmlns:psf='http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework' " +
            "xmlns:psk='http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords' " +
            "xmlns:ns0000='http://schemas.vendor.example/2019/07/driver' xmlns:ipp='http://schemas.vendor.example/ipp/2019/07/printing' version='1'>" +
            "<psf:Feature name='psk:PageOrientation'><psf:Option name='psk:Portrait'/></psf:Feature>" +
            features + "</psf:PrintTicket>"), NullLogger.Instance);

        private static string Option(string feature, string option) =>
            $"<psf:Feature name='ns0000:{feature}'><psf:Option name='{option}'/></psf:Feature>";

        [Theory]
        [InlineData("Tray1", "tray-1")]
        [InlineData("LargeCapacity12", "large-capacity-12")]
        [InlineData("Stationery", "stationery")]
        public void PddToIppKeyword_HyphenatesWordsAndDigitRuns(string pdd, string ipp)
        {
            Assert.Equal(ipp, pdd.PddToIppKeyword());
        }

        [Fact]
        public void Finishing_MapsEachFeatureByNamePddKeywordOrIppKeyword()
        {
            var ticket = Ticket(Option("JobStapleAllDocuments", "psk:StapleTopLeft") +
                                Option("DocumentBind", "ns0000:BindLeft") +
                                Option("DocumentHolePunch", "ns0000:HolePunchDualLeft") +
                                Option("DocumentFold", "ns0000:fold_half") +
                                Option("DocumentBooklet", "ns0000:True"));

            var finishing = ticket.Finishing;

            Assert.Equal("finishings", finishing.Name);
            Assert.Equal(new[] { IppFinishings.StapleTopLeft, IppFinishings.BindLeft, IppFinishings.PunchDualLeft, IppFinishings.FoldHalf, IppFinishings.Booklet },
                finishing.Values.OfType<Enum>().Select(v => (IppFinishings)v.Value));
        }

        [Fact]
        public async Task EnumGivenByName_IsEncodedAsTheFourByteRfc8011Value()
        {
            var request = new IppRequestMessage { OperationId = IppOperation.PrintJob };
            request.Attributes.Add(Ticket("<ipp:Feature group='job' name='orientation-requested' type='enum' value='reverse-landscape'/>").CustomAttributes);
            var stream = new MemoryStream();

            await new IppRequestMessageFormatter().WriteAsync(stream, request);

            var expected = new byte[] { 0x23, 0, 21 }.Concat(Encoding.ASCII.GetBytes("orientation-requested")).Concat(new byte[] { 0, 4, 0, 0, 0, 5 });
            Assert.Contains(System.Convert.ToHexString(expected.ToArray()), System.Convert.ToHexString(stream.ToArray()));
        }

        [Fact]
        public void Finishing_DropsUnknownAndNoneOptions()
        {
            Assert.Null(Ticket(Option("JobStapleAllDocuments", "psk:None") + Option("DocumentFold", "ns0000:Origami")).Finishing);
        }

        [Fact]
        public void CustomAttributes_ReadTheVendorFeatures_WithGroupAndType()
        {
            var ticket = Ticket("<ipp:Feature group='ipp:job' name='smi14524-printer-url' type='uri' value='ipp://printer.example.org/ipp/print'/>" +
                                "<ipp:Feature group='operation' name='smi14524-direct-print' type='boolean' value='true'/>" +
                                "<ipp:Feature name='no-group' type='keyword' value='skipped'/>");

            var attributes = ticket.CustomAttributes.ToList();

            Assert.Equal(new[] { "smi14524-printer-url", "smi14524-direct-print" }, attributes.Select(a => a.Name));
            Assert.Equal((IppAttributeTag.Job, IppAttributeTag.Uri), (attributes[0].GroupTag, attributes[0].ValueTag));
            Assert.Equal("ipp://printer.example.org/ipp/print", attributes[0].Values[0].ToString());
            Assert.Equal((IppAttributeTag.Operation, IppAttributeTag.Boolean), (attributes[1].GroupTag, attributes[1].ValueTag));
        }
    }
}
