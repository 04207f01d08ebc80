using FendeNor.Modules.Print.Beacon;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using PdfPageCount = FendeNor.Modules.Print.Beacon.PrintScoutIntegration.PdfPageCount;

namespace FendeNor.Modules.Print.Tests
{
    public class PageCountTests
    {
        public static TheoryData<PdfPageCount, int?, int, int> Cases => new()
        {
            // An error-free analysis with pages wins over the spooler.
            { new PdfPageCount(5, 2, null), 7, 5, 2 },
            // A failed analysis gives way to the spooler, whose pages all count as colour.
            { new PdfPageCount(5, 2, "damaged xref"), 7, 7, 7 },
            // ... unless the spooler has no count.
            { new PdfPageCount(5, 2, "damaged xref"), null, 5, 2 },
            { null, 4, 4, 4 },
            // Neither knows: two colour pages.
            { new PdfPageCount(0, 0, null), null, 2, 2 },
            { null, null, 2, 2 },
        };

        [Theory]
        [MemberData(nameof(Cases))]
        public void ConsolidatePageCounts_PicksTheTrustedCount(PdfPageCount pdf, int? osPages, int pages, int colorPages)
        {
            Assert.Equal((pages, colorPages), PrintScoutIntegration.ConsolidatePageCounts(pdf, osPages, "7", NullLogger.Instance));
        }
    }
}
