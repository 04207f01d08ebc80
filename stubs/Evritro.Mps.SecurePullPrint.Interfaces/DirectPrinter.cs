// Stand-in for Evritro.Mps.SecurePullPrint.Interfaces.DirectPrinter (maker's library, not in the repository).
using System;
using System.Runtime.Serialization;

namespace Evritro.Mps.SecurePullPrint.Interfaces
{
    /// <summary>
    /// A direct-print queue as the cloud describes it; stored as JSON in the queue's registry key.
    /// </summary>
    [DataContract]
    public class DirectPrinter
    {
        [DataMember]
        public Guid QueueId { get; set; }

        [DataMember]
        public string QueueName { get; set; }

        [DataMember]
        public DirectPrinterQueueType QueueType { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string OsQueueName { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>Network address (host name, IP or URI) of the printer.</summary>
        [DataMember]
        public string PrinterAddress { get; set; }

        /// <summary>JSON of the IPP queue options selected for this queue.</summary>
        [DataMember]
        public string IppQueueConfiguration { get; set; }

        [DataMember]
        public bool IsWfh { get; set; }

        [DataMember]
        public DirectPrinterQueueStatus Status { get; set; }
    }
}
