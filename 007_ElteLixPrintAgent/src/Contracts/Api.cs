using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts
{
    /// <summary>
    /// Simple interface for reporting API endpoints that the Clientless Print Agent implements.
    /// </summary>
    [DataContract(Namespace = "http://schemas.beacon.example/Beacon")]
    public partial class Api
    {
        #region Public properties

        /// <summary>
        /// The API name
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Name;

        /// <summary>
        /// The API endpoint
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Endpoint;

        #endregion
    }
}
