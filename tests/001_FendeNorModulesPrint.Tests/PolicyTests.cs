using System;
using System.IO;
using System.Xml.Serialization;
using Beacon.Contracts;
using Evritro.Printing.Ipp.Attribute;
using FendeNor.Modules.Print.Beacon;
using FendeNor.Modules.Print.Blueprint;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace FendeNor.Modules.Print.Tests
{
    public class PolicyTests
    {
        [Fact]
        public void ApplyPolicy_WithoutTheAgent_GivesEmptyResultsAndLeavesTheAttributes()
        {
            var policy = new PolicyIntegration(new TestClient(), NullLogger<PolicyIntegration>.Instance);
            var attributes = new IppAttributeCollection();
            var job = new Job { Identifier = Guid.NewGuid(), User = new User { Name = "anna" }, Contents = new Contents() };

            var results = policy.ApplyPolicyToJob("anna\\DOMAIN", job, "report", "/spool/7.pdf", "7", "Office", attributes);

            Assert.False(results.Cancelled);
            Assert.Null(results.PolicyName);
            Assert.Null(results.RuleViolations);
            Assert.Empty(attributes);
        }

        [Fact]
        public void PolicyResults_ReadsTheVerdictOfThePolicyNamespace()
        {
            const string reply = "<PolicyResults xmlns='http://www.evritro.com/OutputManagement/Policy'>" +
                                 "<PolicyId>3</PolicyId><PolicyName>Mono only</PolicyName><Cancelled>true</Cancelled>" +
                                 "<RuleViolations><Rule TriggerId='11' Action='Cancel'/><Rule TriggerId='12' Action='Notify'/></RuleViolations>" +
                                 "</PolicyResults>";

            var results = (PolicyResults)new XmlSerializer(typeof(PolicyResults)).Deserialize(new StringReader(reply));

            Assert.True(results.Cancelled);
            Assert.Equal(3, results.PolicyId);
            Assert.Equal("Mono only", results.PolicyName);
            Assert.Equal(new[] { 11, 12 }, results.RuleViolations.Rule.ConvertAll(r => r.TriggerId));
            Assert.Equal("Cancel", results.RuleViolations.Rule[0].Action);
        }
    }
}
