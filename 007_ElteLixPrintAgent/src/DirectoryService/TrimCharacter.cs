/*
 * One trim step: optionally strip control characters, then trim any characters listed in Start
 * from the front and in End from the back.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ElteLix.PrintAgent.DirectoryService
{
    public class TrimCharacter
    {
        [XmlAttribute]
        public string Start { get; set; }

        [XmlAttribute]
        public string End { get; set; }

        [XmlAttribute, DefaultValue(false)]
        public bool RemoveControlCharacters { get; set; }
    }
}
