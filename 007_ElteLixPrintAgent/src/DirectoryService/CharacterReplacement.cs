/*
 * A substring rule read from XML attributes: every occurrence of Value is replaced by With.
 */
using System.Xml.Serialization;

namespace ElteLix.PrintAgent.DirectoryService
{
    public class CharacterReplacement
    {
        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public string With { get; set; }
    }
}
