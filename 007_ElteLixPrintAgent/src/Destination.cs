using System.Runtime.Serialization;

namespace ElteLix
{
    /// <summary>
    /// Where a print job goes.
    /// </summary>
    [DataContract(Namespace = "http://www.evritro.com/Beacon")]
    public class Destination
    {
        /// <summary>
        /// Kind of medium the destination prints on.
        /// </summary>
        public enum MediaType
        {
        }

        [DataMember(EmitDefaultValue = false)]
        public string DeviceName { get; set; }
    }
}
