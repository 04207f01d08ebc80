/*
 * Holds a regular expression whose first capture group becomes the mapped value.
 */
using System.Xml.Serialization;

namespace ElteLix.PrintAgent.DirectoryService
{
    public class ExtractSubString
    {
        [XmlAttribute]
        public string Regex { get; set; }
    }
}
