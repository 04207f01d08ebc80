using System.Xml.Serialization;

namespace ElteLix.PrintAgent.DirectoryService
{
    /// <summary>
    /// The output fields an Active Directory export fills, each from its mappings.
    /// </summary>
    public class ActiveDirectorySettings
    {
        [XmlArrayItem(ElementName = "Field")]
        public Field[] Fields { get; set; }
    }
}
