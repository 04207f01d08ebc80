/*
 * Holds the directory bind credentials and type name read from XML. XmlSerializer skips the enum
 * copy, and nothing here keeps it in step with the string.
 */
using System.DirectoryServices;
using System.Xml.Serialization;

namespace ElteLix.PrintAgent.DirectoryService
{
    public class Authentication
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string AuthenticationType { get; set; }

        [XmlIgnore]
        public AuthenticationTypes AuthenticationTypeAsEnum { get; set; }
    }
}
