using System.IO;
using System.Linq;
using Xunit;

namespace Evritro.Mps.PdfAnalyser.Tests
{
    public class PdfAnalyserTests
    {
        private const string Grey = "0.5 g 0 0 100 100 re f";
        private const string Red = "1 0 0 rg 0 0 100 100 re f";

        private static PdfAnalyserResult Analyse(byte[] pdf, bool extractText = false)
            => PdfAnalyser.Analyse(new MemoryStream(pdf), extractText);

        [Fact]
        public void ReportsPagesColourPagesPaperSizeVersionAndProducer()
        {
            var result = Analyse(new PdfMaker { Compress = true }.Build(Grey, Red, Grey));

            Assert.Null(result.Exception);
            Assert.Equal(3, result.Pages);
            Assert.Equal(1, result.PagesColor);
            Assert.True(result.PageResults[1].IsColor);
            Assert.Equal("A4 Portrait", result.PaperSize.ToString());
            Assert.Equal("%PDF-1.6", result.Version);
            Assert.Equal("TestProducer", result.Producer);
            Assert.Equal("TestCreator", result.Creator);
            Assert.Null(result.PageResults[0].Text);
        }

        [Fact]
        public void ReadsCrossReferenceStreamsAndObjectStreams()
        {
            var result = Analyse(new PdfMaker { Compress = true, ObjectStreams = true }.Build(Red, Grey));

            Assert.Null(result.Exception);
            Assert.Equal(2, result.Pages);
            Assert.Equal(1, result.PagesColor);
            Assert.Equal("TestProducer", result.Producer);
        }

        [Fact]
        public void ExtractsTextWhenAsked()
        {
            var pdf = new PdfMaker { MediaBox = "[0 0 612 792]" }.Build("BT /F1 12 Tf (Hello) Tj [(Wor) -20 (ld)] TJ ET");

            var result = Analyse(pdf, extractText: true);

            Assert.Equal("Hello World", result.PageResults.Single().Text.ToString());
            Assert.Equal("Letter Portrait", result.PaperSize.ToString());
        }

        [Fact]
        public void RotatedPageTurnsItsPaperSize()
        {
            var result = Analyse(new PdfMaker { PageEntries = "/Rotate 90 " }.Build(Grey));

            Assert.Equal(90, result.PageResults.Single().Rotate);
            Assert.Equal("A4 Landscape", result.PageResults.Single().ApplyRotate().ToString());
        }

        [Theory]
        [InlineData("RC4")]
        [InlineData("AESV2")]
        public void EncryptedFileWithEmptyUserPasswordOpens(string encryption)
        {
            var pdf = new PdfMaker { Encryption = encryption, Compress = true, Permissions = -8 }.Build(Grey, Red);

            var result = Analyse(pdf);

            Assert.Null(result.Exception);
            Assert.Equal(2, result.Pages);
            Assert.Equal(1, result.PagesColor);
            Assert.Equal("TestProducer", result.Producer);
            Assert.Equal("Modify, CopyContent, Annotation, FillForm, CopyForAccessibility, AssembleDocument, PrintHiQuality", result.Permissions);
        }

        [Fact]
        public void EncryptedFileWithIncrementalUpdateOpens()
        {
            var text = System.Text.Encoding.Latin1.GetString(new PdfMaker { Encryption = "RC4" }.Build(Grey, Red));
            var trailer = text.Substring(text.LastIndexOf("trailer"), text.LastIndexOf("startxref") - text.LastIndexOf("trailer"));
            var prev = text.Substring(text.LastIndexOf("startxref") + 10).Split('\n')[0];
            var update = $"xref\n1 1\n{text.IndexOf("1 0 obj"):0000000000} 00000 n\r\n{trailer.Replace(" >>", $" /Prev {prev} >>")}startxref\n{text.Length}\n%%EOF\n";

            var result = Analyse(PdfMaker.Latin1(text + update));

            Assert.Null(result.Exception);
            Assert.Equal(1, result.PagesColor);
            Assert.Equal("TestProducer", result.Producer);
        }

        [Fact]
        public void EncryptedFileWithUserPasswordCannotBeOpened()
        {
            var result = Analyse(new PdfMaker { Encryption = "RC4", UserPassword = "secret" }.Build(Red, Red));

            Assert.Equal("Cannot Open", result.Permissions);
            Assert.NotNull(result.Exception);
            Assert.Equal(2, result.Pages);
            Assert.Equal(0, result.PagesColor);
        }

        [Fact]
        public void DamagedFilesReportTheirFailureInsteadOfThrowing()
        {
            var garbage = Analyse(PdfMaker.Latin1("this is no pdf at all"));
            Assert.NotNull(garbage.Exception);
            Assert.Equal(0, garbage.Pages);

            var pdf = new PdfMaker().Build(Grey, Red);
            var truncated = Analyse(pdf.Take(pdf.Length / 2).ToArray());
            Assert.NotNull(truncated.Exception);

            // A wrong startxref: the page count is still found by pattern matching.
            var text = System.Text.Encoding.Latin1.GetString(pdf);
            var brokenXref = text.Substring(0, text.LastIndexOf("startxref")) + "startxref\n7\n%%EOF\n";
            var broken = Analyse(PdfMaker.Latin1(brokenXref));
            Assert.NotNull(broken.Exception);
            Assert.Equal(2, broken.Pages);

            // Page 2's contents point at the info dictionary: the failed page keeps the size it inherits.
            var legal = System.Text.Encoding.Latin1.GetString(new PdfMaker { MediaBox = "[0 0 612 1008]" }.Build(Grey, Red));
            var damagedPage = Analyse(PdfMaker.Latin1(legal.Replace("/Contents 7 0 R", "/Contents 3 0 R")));
            Assert.NotNull(damagedPage.Exception);
            Assert.Equal(2, damagedPage.PageResults.Count);
            Assert.Equal("Legal Portrait", damagedPage.PageResults[1].PaperSize.ToString());

            // The producer points at an object that refers to itself: it reads as no producer.
            var looped = System.Text.Encoding.Latin1.GetString(new PdfMaker { ExtraObject = "4 0 R" }.Build(Grey));
            var selfReference = Analyse(PdfMaker.Latin1(looped.Replace("/Producer (TestProducer)", "/Producer 4 0 R         ")));
            Assert.Null(selfReference.Exception);
            Assert.Null(selfReference.Producer);
            Assert.Equal("TestCreator", selfReference.Creator);
        }

        [Theory]
        [InlineData("0 0 1 RG 0 0 m 100 100 l S", true)]
        [InlineData("0.3 0.3 0.3 RG 0 0 m 100 100 l S", false)]
        [InlineData("/DeviceRGB cs 0 1 0 sc 0 0 10 10 re f", true)]
        [InlineData("/DeviceCMYK cs 0 0 0 1 scn 0 0 10 10 re f", false)]
        [InlineData("0.2 0 0 0 k 1 0 0 1 5 5 cm 0 0 10 10 re f", true)]
        [InlineData("q 1 0 0 rg Q 0 0 10 10 re f", false)]
        [InlineData("BT /F1 12 Tf 1 0 0 rg (x) Tj ET", true)]
        [InlineData("BT /F1 12 Tf 1 0 0 rg 3 Tr (x) Tj ET", false)]
        [InlineData("BI /W 1 /H 1 /CS /RGB /BPC 8 /F /AHx ID 00ff00> EI", true)]
        [InlineData("BI /W 1 /H 1 /CS /G /BPC 8 /F /AHx ID 80> EI", false)]
        [InlineData("BI /W 1 /H 1 /CS /G /BPC 8 ID \u0080 EI 1 0 0 rg 0 0 10 10 re f", true)]
        public void ColourIsFoundInPageContent(string content, bool isColor)
        {
            var result = Analyse(new PdfMaker().Build(content));

            Assert.Null(result.Exception);
            Assert.Equal(isColor, result.PageResults.Single().IsColor);
        }

        [Theory]
        [InlineData("/DeviceRGB", "\u00ff\u0000\u0000", true)]
        [InlineData("/DeviceRGB", "\u0080\u0080\u0080", false)]
        [InlineData("/DeviceGray", "\u00ff\u0000\u0000", false)]
        public void ColourIsFoundInImageXObjects(string colorSpace, string pixel, bool isColor)
        {
            var data = string.Concat(Enumerable.Repeat(pixel, 8));
            var image = $"<< /Type /XObject /Subtype /Image /Width 8 /Height 1 /ColorSpace {colorSpace} " +
                        $"/BitsPerComponent 8 /Length {data.Length} >>\nstream\n{data}\nendstream";

            var result = Analyse(new PdfMaker { ExtraObject = image }.Build("q 8 0 0 1 0 0 cm /X1 Do Q"));

            Assert.Null(result.Exception);
            Assert.Equal(isColor, result.PageResults.Single().IsColor);
        }

        [Fact]
        public void EachPageUsesItsOwnImageOfTheSameName()
        {
            static string Image(string pixel) => "<< /Type /XObject /Subtype /Image /Width 8 /Height 1 /ColorSpace /DeviceRGB /BitsPerComponent 8 /Length 24 >>\nstream\n" +
                                                 string.Concat(Enumerable.Repeat(pixel, 8)) + "\nendstream";
            var text = System.Text.Encoding.Latin1.GetString(new PdfMaker { ExtraObject = Image("\u0080\u0080\u0080") }.Build("/X1 Do", "/X1 Do"));
            // An update gives page 2 (object 7) another image under the same name.
            var body = $"7 0 obj\n<< /Type /Page /Parent 2 0 R /Contents 8 0 R /Resources << /XObject << /X1 10 0 R >> >> >>\nendobj\n10 0 obj\n{Image("\u00ff\u0000\u0000")}\nendobj\n";
            var prev = text.Substring(text.LastIndexOf("startxref") + 10).Split('\n')[0];
            var update = $"xref\n7 1\n{text.Length:0000000000} 00000 n\r\n10 1\n{text.Length + body.IndexOf("10 0 obj"):0000000000} 00000 n\r\n" +
                         $"trailer\n<< /Size 11 /Root 1 0 R /Prev {prev} >>\nstartxref\n{text.Length + body.Length}\n%%EOF\n";

            var result = Analyse(PdfMaker.Latin1(text + body + update));

            Assert.False(result.PageResults[0].IsColor);
            Assert.True(result.PageResults[1].IsColor);
        }

        [Fact]
        public void ColourIsFoundInFormXObjects()
        {
            const string form = "<< /Type /XObject /Subtype /Form /BBox [0 0 10 10] /Length 27 >>\nstream\n0 0 1 rg 0 0 10 10 re f   \nendstream";

            var result = Analyse(new PdfMaker { ExtraObject = form }.Build("/X1 Do", Grey));

            Assert.Equal(1, result.PagesColor);
            Assert.True(result.PageResults[0].IsColor);
        }
    }
}
