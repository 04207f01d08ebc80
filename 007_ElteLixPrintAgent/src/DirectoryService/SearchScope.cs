/*
 * Describes a search scope: three flags for current users, current machines and trusted entries,
 * plus name lists to include and exclude. It is read from XML attributes and Name elements. The
 * flags are plain properties over private fields. They default to false, and XmlSerializer leaves
 * them out when they are false.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ElteLix.PrintAgent.DirectoryService
{
    public class SearchScope
    {
        private bool _includeCurrentUsers;
        private bool _includeCurrentMachines;
        private bool _includeTrusted;

        [XmlAttribute, DefaultValue(false)]
        public bool IncludeCurrentUsers
        {
            get { return _includeCurrentUsers; }
            set { _includeCurrentUsers = value; }
        }
        [DefaultValue(false), XmlAttribute]
        public bool IncludeCurrentMachines
        {
            get { return _includeCurrentMachines; }
            set { _includeCurrentMachines = value; }
        }

        [DefaultValue(false), XmlAttribute]
        public bool IncludeTrusted
        {
            get { return _includeTrusted; }
            set { _includeTrusted = value; }
        }

        /// <summary>
        /// Include and Exclude stay null when their XML elements are absent.
        /// </summary>
        [XmlArrayItem(ElementName = "Name")]
        public string[] Include { get; set; }

        [XmlArrayItem(ElementName = "Name")]
        public string[] Exclude { get; set; }
    }
}
