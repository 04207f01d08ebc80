using Xunit;

namespace PrinterPreferenceCli.Tests
{
    public class StringExtensionsTests
    {
        [Theory]
        [InlineData("Tray1", "tray-1")]
        [InlineData("a12", "a-12")]
        [InlineData("LargeCapacity", "large-capacity")]
        public void PddToIppKeyword_kebabs_and_splits_digit_runs(string pdd, string ipp)
        {
            Assert.Equal(ipp, pdd.PddToIppKeyword());
        }

        [Theory]
        [InlineData("media-size", "MediaSize")]
        [InlineData("tray-1", "Tray1")]
        [InlineData("by-pass-tray", "ByPassTray")]
        public void Ppdize_pascal_cases_ipp_keywords(string ipp, string ppd)
        {
            Assert.Equal(ppd, ipp.Ppdize());
        }

        [Fact]
        public void CapitalizeAfter_leaves_a_trailing_separator()
        {
            Assert.Equal("A_B-c-", "a_b-c-".CapitalizeAfter('_'));
        }
    }
}
