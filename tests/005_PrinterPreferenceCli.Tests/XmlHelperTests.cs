using System;
using System.Reflection;
using System.Xml;
using PrinterPreferenceCli.Commands.PrintTicketXml;
using Xunit;

namespace PrinterPreferenceCli.Tests
{
    public class XmlHelperTests
    {
        private const string Psf = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";
        private const string Psk = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords";

        private static XmlDocument Ticket()
        {
            var document = new XmlDocument();
            document.LoadXml(
                $"<psf:PrintTicket xmlns:psf='{Psf}' xmlns:psk='{Psk}' xmlns='urn:default'>" +
                "<psf:Feature name='psk:PageMediaSize'><psf:Option name='psk:ISOA4'/></psf:Feature>" +
                "<psf:Feature name='ns0000:DocumentBind' xmlns:ns0000='urn:vendor'>" +
                "<psf:Option name='ns0000:BindLeft' xmlns:ns0000='urn:other'/></psf:Feature>" +
                "</psf:PrintTicket>");
            return document;
        }

        [Fact]
        public void XmlDocQName_resolves_prefixes_against_the_root_declarations()
        {
            var ticket = Ticket();

            Assert.Equal(Psk, XmlDocQName.GetUri(ticket, "psk:ISOA4"));
            Assert.Equal("urn:default", XmlDocQName.GetUri(ticket, "ISOA4"));
            Assert.Equal("ISOA4", XmlDocQName.GetLocalName("psk:ISOA4"));
            Assert.Equal("ISOA4", XmlDocQName.GetLocalName("ISOA4"));
            Assert.Equal("psk:JobInputBin", XmlDocQName.GetQName(ticket, Psk, "JobInputBin"));
            // Declared only below the root, so the bare name comes back.
            Assert.Equal("DocumentBind", XmlDocQName.GetQName(ticket, "urn:vendor", "DocumentBind"));
        }

        [Theory]
        [InlineData(typeof(SelectCommand))]
        [InlineData(typeof(UpdateCommand))]
        public void Xml_commands_resolve_every_prefix_of_the_ticket_and_the_first_binding_wins(Type commandType)
        {
            var ticket = Ticket();
            var command = Activator.CreateInstance(commandType);
            var method = commandType.GetMethod("XmlNamespaceManager", BindingFlags.NonPublic | BindingFlags.Instance);

            var manager = (XmlNamespaceManager) method!.Invoke(command, new object[] { ticket.CreateNavigator() });

            Assert.Equal("urn:vendor", manager.LookupNamespace("ns0000"));
            var media = ticket.SelectSingleNode("//psf:Feature[@name='psk:PageMediaSize']/psf:Option/@name", manager);
            Assert.Equal("psk:ISOA4", media!.Value);
            Assert.Single(ticket.SelectNodes("//psf:Feature/psf:Option[@name='ns0000:BindLeft']", manager)!);
        }
    }
}
