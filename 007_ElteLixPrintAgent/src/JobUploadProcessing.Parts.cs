using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;

using ElteLix.AssetManagement.DataCollection.Windows.Query;
using ElteLix.PrintAgent.Channel.Events;
using ElteLix.PrintAgent.Communication;
using ElteLix.PrintAgent.Contracts;

namespace ElteLix.PrintAgent
{
    internal partial class JobUploadProcessing
    {
        /// <summary>
        /// The job as the FendeNor service takes it. A job whose file is not there yet is pending; a job the
        /// service holds already is durably posted.
        /// </summary>
        static Job PostJobToBeacon(Job job)
        {
            if (job.JobPath != null && !File.Exists(job.JobPath))
                throw new PendingJobException(string.Format("job file {0} is not there yet", job.JobPath));

            var service = FendeNorService.InstanceOrNull(isCloudBackendEnabledOnDefault: true);
            if (service != null && service.HoldsJobUpload(job.Id))
                throw new PostingJobToFendeNorServiceException("the fendenor service holds the job already");

            var fendeNorJob = job as FendeNorJob ?? Copy<FendeNorJob>(job);
            fendeNorJob.MetaData = fendeNorJob.MetaData ?? new JobMetaData();
            fendeNorJob.CreatedTime = job.SubmittedTime;
            fendeNorJob.JobFilePath = job.JobPath;
            fendeNorJob.MetaData.TotalPages = job.TotalPages;
            fendeNorJob.MetaData.MimeType = "application/octet-stream";
            return fendeNorJob;
        }

        /// <summary>
        /// With file logging, a posted job's record is kept as a completed job in the logs folder.
        /// </summary>
        static void ChangeToCompleteJob(JobUpload entry)
        {
            var folder = Path.Combine(LocalConfig.Current.LogsPath, "CompletedJobs");
            Directory.CreateDirectory(folder);
            using (var stream = File.Create(Path.Combine(folder, entry.Job.Id + ".xml")))
                new DataContractSerializer(typeof(JobUpload)).WriteObject(stream, entry);
        }

        static void PublishJobUpload(object details, Exception error)
        {
            JobUploadEvents.Publish(details, error);
        }

        /// <summary>The same data contract members as another type (a job as its subclass).</summary>
        static T Copy<T>(object source)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(source.GetType()).WriteObject(stream, source);
                stream.Position = 0;
                var text = new StreamReader(stream).ReadToEnd()
                    .Replace("<" + source.GetType().Name + " ", "<" + typeof(T).Name + " ")
                    .Replace("</" + source.GetType().Name + ">", "</" + typeof(T).Name + ">");
                using (var reader = System.Xml.XmlReader.Create(new StringReader(text)))
                    return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }
    }

    /// <summary>
    /// Collects SNMP data of the devices jobs go to: each is queued for collection, as the COM device monitor's
    /// MonitorPrinter does. The device is reached by its name (an IP address or host name); one whose name does not
    /// resolve is not queued.
    /// </summary>
    public static class JobParser
    {
        public static void CollectSnmpInfo(ElteLix.Destination destination)
        {
            if (string.IsNullOrEmpty(destination?.DeviceName)) return;
            try
            {
                var address = Dns.GetHostAddresses(destination.DeviceName).First();
                DeviceCollectionService.QueueDevice(new DeviceMonitorEntry(address, destination.DeviceName, null, true, true));
                Log.Verbose("SNMP collection queued for {0}", destination.DeviceName);
            }
            catch (SocketException)
            {
                Log.Verbose("SNMP collection skipped for {0}: no address", destination.DeviceName);
            }
        }
    }

    public static class NetworkHelper
    {
        /// <summary>The local address the machine would use to reach the address (no packet is sent).</summary>
        public static IPAddress LocalAddressFor(IPAddress remote)
        {
            using (var socket = new Socket(remote.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Connect(remote, 9);
                return ((IPEndPoint)socket.LocalEndPoint).Address;
            }
        }
    }

    /// <summary>
    /// The IPP secure queues the agent serves, by the spool queue they belong to (registry, under the agent key).
    /// </summary>
    public static class PrintOptionsSource
    {
        public const string IppSecureQueuesKey = ElteLix.Library.AgentRegistry.PrintAgentRegistryKey + "\\IppSecureQueues";

        public static string FindIppSecureQueueName(Job job)
        {
            var queue = job.Destination?.DeviceName;
            return queue == null ? null : ElteLix.Library.RegistryOperations.ReadRegistryValue(IppSecureQueuesKey, queue, (object)null)?.ToString();
        }
    }
}
