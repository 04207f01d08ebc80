/*
 * Replaces a whole value matching Value, case-insensitively, with With; AssembleField drops the
 * value when With is blank.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ElteLix.PrintAgent.DirectoryService
{
    public class ValueReplacement
    {
        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public string With { get; set; }

        [XmlAttribute, DefaultValue(false)]
        public bool WithNull { get; set; }
    }
}
