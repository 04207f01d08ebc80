/*
 * Describes how one field value is built from directory properties: either a single Property or
 * several combined ones, followed by value and character replacements, trimming and regex
 * extraction. ActiveDirectoryFieldExtractor.AssembleField applies these steps in that order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElteLix.PrintAgent.DirectoryService
{
    public class Mapping
    {
        [XmlAttribute]
        public string Property { get; set; }
        public ExtractSubString ExtractSubString { get; set; }
        public CombineProperties CombineProperties { get; set; }

        [XmlArrayItem(ElementName = "Replace")]
        public ValueReplacement[] ValueReplacements { get; set; }

        [XmlArrayItem(ElementName = "Replace")]
        public CharacterReplacement[] CharacterReplacements { get; set; }

        [XmlArrayItem(ElementName = "Trim")]
        public TrimCharacter[] TrimCharacters { get; set; }

        /// <summary>
        /// Yields the combined property names when present, even if Property is also set; otherwise
        /// it yields Property unless that is blank, so a mapping can yield nothing.
        /// </summary>
        public IEnumerable<string> GetMappingProperties()
        {
            if (CombineProperties?.Properties != null)
            {
                foreach (var prop in CombineProperties.Properties)
                {
                    yield return prop;
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(Property) == false)
                {
                    yield return Property;
                }
            }
        }
    }
}
