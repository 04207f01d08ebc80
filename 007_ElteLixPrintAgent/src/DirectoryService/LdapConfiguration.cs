/*
 * Groups the directory connection settings read from XML: credentials, a user-listing filter,
 * search paths as Path elements, and the domain and forest search scopes.
 */
using System.Xml.Serialization;

namespace ElteLix.PrintAgent.DirectoryService
{
    public class LdapConfiguration
    {
        public Authentication Authentication { get; set; }
        public string ListUsersFilter { get; set; }

        public bool BasicLdapServer { get; set; }

        [XmlArrayItem(ElementName = "Path")]
        public string[] SearchPaths { get; set; }

        public SearchScope SearchDomains { get; set; }
        public SearchScope SearchForests { get; set; }
    }
}
