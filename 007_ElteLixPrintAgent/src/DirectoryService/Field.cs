/*
 * Names one output field. Its Mapping elements are tried in order, and Default is used when none
 * yields a value.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace ElteLix.PrintAgent.DirectoryService
{
    [DebuggerDisplay("{Name}")]
    public class Field
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute, DefaultValue(null)]
        public string Default { get; set; }

        [XmlElement("Mapping")]
        public Mapping[] Mappings { get; set; }
    }
}
