using System;
using System.IO;
using System.Xml;
using ElteLix.Library;
using ElteLix.PrintAgent;
using ElteLix.PrintAgent.PrintTracker;
using Xunit;

namespace PrintTracker.Tests
{
    public class XmlRecordTests
    {
        private static XmlDocument Write(Action<XmlWriter> write)
        {
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
                write(writer);
            var document = new XmlDocument();
            document.LoadXml(text.ToString());
            return document;
        }

        [Fact]
        public void Printer_record_holds_the_queue_share_ports_and_driver_files()
        {
            InMemorySpooler.AddDriver(new DriverInformation { Name = "Record Driver", DriverPath = @"C:\drv\unidrv.dll", DataFile = "/drivers/data/generic.gpd" });
            var printer = new PrinterInformation
            {
                UnqualifiedPrinterName = "Front Desk", Attributes = (PrinterAttributes)8, ShareName = "frontdesk",
                PortNames = new[] { "LPT1:", "FILE:" }, DriverName = "Record Driver", Comment = "first\r\nsecond",
            };

            XmlDocument xml = Write(w => new LogicalPrinterInfo(printer, DateTime.Now).WriteXml(w));
            XmlNamespaceManager ns = NamespaceConstants.FormXmlNamespaceManager(xml);

            Assert.Equal("7.0", xml.SelectSingleNode("/lp:LogicalPrinter/@Version", ns).Value);
            Assert.Equal("Front Desk", xml.SelectSingleNode("//lp:PrinterName", ns).InnerText);
            Assert.Equal("FRONTDESK", xml.SelectSingleNode("//lp:ShareName", ns).InnerText);
            Assert.Equal("LPT1:,FILE:", xml.SelectSingleNode("//lp:PortName", ns).InnerText);
            Assert.Equal("first  second", xml.SelectSingleNode("//lp:Comments", ns).InnerText);
            Assert.Equal("generic.gpd", xml.SelectSingleNode("//lp:DriverDataFileName", ns).InnerText);
            Assert.Null(xml.SelectSingleNode("//lp:IsFendeNor", ns));
        }

        [Fact]
        public void Job_record_rounds_the_size_and_writes_only_the_devmode_fields_that_are_set()
        {
            var job = new PrintJobInformation
            {
                UserName = "JDOE", UserDomainName = "CORP", DocumentName = "Quarterly.pdf", DataType = "RAW", Size = 1025,
                TotalPages = 3, PagesPrinted = 5, SubmittedUtc = DateTime.UtcNow,
                DevMode = new DevMode { Fields = (DevModeFields)(0x0400 | 0x0800 | 0x1000), PrintQuality = -3, Color = 2, Duplex = 3, Copies = 9 },
                AttributeInfoIsValid = true, AttributeInfoPagesPerSide = 2,
            };
            Guid guid = Guid.NewGuid();

            XmlDocument xml = Write(w => new PrintJobInfo(job, "/spool/x.rps", guid).WriteXml(w));
            XmlNamespaceManager ns = NamespaceConstants.FormXmlNamespaceManager(xml);
            Func<string, string> value = name => xml.SelectSingleNode("//pj:" + name, ns)?.InnerText;

            Assert.Equal("7.4", xml.SelectSingleNode("/pj:PrintJob/@Version", ns).Value);
            Assert.Equal(guid.ToString(), value("JobGuid"));
            Assert.Equal("2", value("JobSize"));
            Assert.Equal("5", value("Pages"));
            Assert.Equal(("0", "1", "1", "1", "0"), (value("PrintQuality"), value("Color"), value("Duplex"), value("Tumble"), value("XResolution")));
            Assert.Null(value("Copies"));
            Assert.Equal("2", value("PagesPerSide"));

            job.DevMode = new DevMode { Copies = 9 };
            job.AttributeInfoIsValid = false;
            xml = Write(w => new PrintJobInfo(job, "/spool/x.rps", guid).WriteXml(w));
            ns = NamespaceConstants.FormXmlNamespaceManager(xml);
            Assert.Equal("0", value("Fields"));
            Assert.Null(value("Copies"));
            Assert.Null(value("PagesPerSide"));
        }
    }
}
