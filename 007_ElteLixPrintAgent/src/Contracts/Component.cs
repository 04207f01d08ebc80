/*
 * A data-contract pair of a required name and version that describes one optional agent component
 * (Agent.Components holds an array of them), plus string constants for known component names.
 */
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts
{
    /// <summary>
    /// Simple interface for reporting optional agent components.
    /// </summary>
    [DataContract(Namespace = "http://schemas.beacon.example/Beacon")]
    public class Component
    {
        // knownType constants
        public const string ComponentName_Keys = "Keys";
        public const string ComponentName_SitePassword = "SitePassword";
        public const string ComponentName_VdiImage = "VdiImage";

        #region Private members

        private string name;
        private string version;

        #endregion

        #region Public properties

        /// <summary>
        /// The component name.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The component version.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Version
        {
            get { return version; }
            set
            {
                version = value;
            }
        }

        public override string ToString()
        {
            // A null part is concatenated as an empty string, so Name "Keys" with a null Version
            // gives "Keys " with a trailing space.
            return Name + " " + Version;
        }
        #endregion
    }
}
