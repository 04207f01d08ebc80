/*
 * Lists properties whose values are joined, in order, into one field value using Separator, which
 * defaults to a single space.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ElteLix.PrintAgent.DirectoryService
{
    public class CombineProperties
    {
        [XmlArrayItem(ElementName = "Property")]
        public string[] Properties { get; set; }

        [DefaultValue(" "), XmlAttribute]
        public string Separator { get; set; }

        public CombineProperties()
        {
            Separator = " ";
        }
    }
}
