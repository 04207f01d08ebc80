using System;
using Evritro.Printing.Ipp;
using Evritro.Printing.Ipp.Attribute;
using Evritro.Printing.Ipp.Standard.PrinterDescription;
using FendeNor.Library.Ipp.Extensions;
using FendeNor.Library.Ipp.Models;
using Xunit;

namespace FendeNor.Library.Ipp.Tests
{
    public class IppHelperTests
    {
        [Theory]
        [InlineData(null, IppJobState.Cancelled)]
        [InlineData("ABORT-JOB", IppJobState.Cancelled)]
        [InlineData("cancel-job", IppJobState.Pending)]
        [InlineData("suspend-job", IppJobState.Pending)]
        public void GetErrorJobState_AbortsUnlessTheJobAsksOtherwise(string jobErrorAction, IppJobState expected)
        {
            var attributes = new IppAttributeCollection();
            if (jobErrorAction != null)
                attributes.Add(new IppAttribute(IppAttributeTag.Operation, IppAttributeTag.Keyword, "job-error-action", jobErrorAction));

            Assert.Equal(expected, new LocalPrintJob { JobAttributes = attributes }.GetErrorJobState());
        }

        [Fact]
        public void GetErrorJobState_ReadsTheActionOnlyFromTheOperationGroup()
        {
            var attributes = new IppAttributeCollection { new IppAttribute(IppAttributeTag.Job, IppAttributeTag.Keyword, "job-error-action", "cancel-job") };

            Assert.Equal(IppJobState.Cancelled, new LocalPrintJob { JobAttributes = attributes }.GetErrorJobState());
        }

        [Fact]
        public void UriIndex_MatchesTheHostOnly_AndPicksTheAuthenticationAtTheSameIndex()
        {
            var uris = new PrinterUriSupported(new[] { new Uri("ipp://printer.example.org/ipp/print"), new Uri("ipps://Secure.Example.org:443/ipp/secure") });
            var authentication = new UriAuthenticationSupported(new[] { "requesting-user-name", "oauth" });

            var index = uris.GetUriIndex(new Uri("https://secure.example.org/other"));

            Assert.Equal(1, index);
            Assert.Equal("oauth", authentication.GetUriAuthentication(index));
            Assert.Equal(-1, uris.GetUriIndex(new Uri("ipp://elsewhere.example.org/ipp/print")));
        }
    }
}
