using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts
{
    /// <summary>
    /// Optional structure advertised by portable app deployments
    /// </summary>
    [DataContract(Namespace = "http://schemas.beacon.example/Beacon")]
    public class Application
    {
        #region Private members

        private string name;
        private string description;

        #endregion

        #region Public properties

        /// <summary>
        /// The application name. Not the friendly name
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Name
        {
            // Name is required when serialized; Description is left out when null.
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The optional application description.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        #endregion
    }
}
