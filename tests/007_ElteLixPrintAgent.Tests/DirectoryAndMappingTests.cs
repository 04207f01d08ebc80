using System.Collections;
using ElteLix.PrintAgent.Contracts.AgentSettings;
using ElteLix.PrintAgent.DirectoryService;
using Xunit;

namespace ElteLix.PrintAgent.Tests
{
    public class DirectoryAndMappingTests
    {
        static Field NewField(string name, string fallback, params Mapping[] mappings) => new Field { Name = name, Default = fallback, Mappings = mappings };

        [Fact]
        public void ActiveDirectoryFieldsAreMappedCombinedAndCleaned()
        {
            var settings = new ActiveDirectorySettings
            {
                Fields = new[]
                {
                    NewField("FullName", null, new Mapping { CombineProperties = new CombineProperties { Properties = new[] { "givenName", "missing", "sn" }, Separator = " " } }),
                    NewField("Department", "none",
                        new Mapping { Property = "department", ValueReplacements = new[] { new ValueReplacement { Value = "IT", With = " " } } },
                        new Mapping { Property = "division", ValueReplacements = new[] { new ValueReplacement { Value = "SALES", With = "Sales & Marketing" } } }),
                    NewField("CostCentre", null, new Mapping
                    {
                        Property = "extensionAttribute1",
                        CharacterReplacements = new[] { new CharacterReplacement { Value = "_", With = "-" } },
                        TrimCharacters = new[] { new TrimCharacter { Start = "0", End = "-", RemoveControlCharacters = true } },
                    }),
                    NewField("Manager", null, new Mapping { Property = "manager", ExtractSubString = new ExtractSubString { Regex = "CN=([^,]+)" } }),
                    NewField("Office", "HQ", new Mapping { Property = "manager", ExtractSubString = new ExtractSubString { Regex = "OU=Nowhere" } }),
                },
            };
            var properties = new Hashtable
            {
                ["givenName"] = new[] { "Ann" },
                ["sn"] = new[] { "Lee", "ignored" },
                ["department"] = new[] { "it" },
                ["division"] = new[] { "sales" },
                ["extensionAttribute1"] = new[] { "00_12\t_34__" },
                ["manager"] = new[] { "CN=Bo Ek,OU=Staff,DC=corp" },
            };
            var extractor = new ActiveDirectoryFieldExtractor(settings);

            var output = extractor.AssembleOutput(properties);

            Assert.Equal("Ann Lee", output["FullName"]);
            Assert.Equal("Sales & Marketing", output["Department"]);
            Assert.Equal("-12-34", output["CostCentre"]);
            Assert.Equal("Bo Ek", output["Manager"]);
            Assert.Equal("HQ", output["Office"]);
            Assert.Equal(new[] { "givenName", "missing", "sn", "department", "division", "extensionAttribute1", "manager", "manager" }, extractor.ListAllFieldProperties());
        }

        [Fact]
        public void DocumentNameMappingsCountPatternsThatDoNotCompile()
        {
            var mappings = new DocumentNameMappings
            {
                Mappings = new[]
                {
                    new DocumentMapping { Name = "Invoice", Matches = new[] { "^INV-\\d+", "([unclosed" } },
                    new DocumentMapping { Name = "Empty" },
                },
            };

            Assert.Equal(1, mappings.Preprocess());
            Assert.Single(mappings.Mappings[0].Regexes);
            Assert.Matches(mappings.Mappings[0].Regexes[0], "INV-42.pdf");
            Assert.Empty(mappings.Mappings[1].Regexes);
        }
    }
}
