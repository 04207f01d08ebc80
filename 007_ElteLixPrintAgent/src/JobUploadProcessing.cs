/*
 * Uploads print jobs recorded by the spool queue tracker. A timer fires every minute, and Pump
 * reads each record file in the two tracker upload folders. Each record is deserialised as a
 * JobUpload, checked for age and release state, and enriched with this agent's address and queue
 * names. It is then posted through IJobPosting, after which the record, and usually the job file,
 * are deleted. Socket, web and pending-job failures leave the record for the next tick, and an
 * interlocked flag stops ticks from overlapping. ProcessJobUpload runs the same enrichment and
 * posting for an in-memory JobUpload, without any file handling.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Timers;

using Ionic.Zip;

using ElteLix.PrintAgent.Channel.Events;
using ElteLix.Library;
using ElteLix.PrintAgent.Communication;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Contracts.AgentSettings;

using File = System.IO.File;
using Timer = System.Timers.Timer;

namespace ElteLix.PrintAgent
{
    internal partial class JobUploadProcessing
    {
        /// <summary>
        /// Interval of 60 000 ms. System.Timers.Timer raises Elapsed on a thread-pool thread and
        /// repeats by default, so ticks could overlap without the guard below.
        /// </summary>
        readonly Timer _jobUploadMonitoringTimer = new Timer(60 * 1000);
        readonly ISettingsManager _settingsManager;
        readonly IJobPosting _jobPosting;
        readonly IInformationProtectionManager _informationProtectionManager;
        readonly Action<Destination> _jobDestinationSnmpCollector;
        readonly Func<string, IPAddress> _ipAddressResolver;
        /// <summary>
        /// 0 when idle and 1 while a pump runs; set by CompareExchange in the timer handler.
        /// </summary>
        int jobUploadInProcessing;

        public JobUploadProcessing(
            ISettingsManager settingsManager,
            IJobPosting jobPosting,
            IInformationProtectionManager informationProtectionManager,
            Action<Destination> jobDestinationSnmpCollector,
            Func<string, IPAddress> ipAddressResolver)
        {
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            _jobPosting = jobPosting ?? throw new ArgumentNullException(nameof(jobPosting));
            _informationProtectionManager = informationProtectionManager ?? throw new ArgumentNullException(nameof(informationProtectionManager));
            _jobDestinationSnmpCollector = jobDestinationSnmpCollector ?? throw new ArgumentNullException(nameof(jobDestinationSnmpCollector));
            _ipAddressResolver = ipAddressResolver ?? throw new ArgumentNullException(nameof(ipAddressResolver));
            _jobUploadMonitoringTimer.Elapsed += JobUploadMonitoringTimer_Elapsed;
        }

        /// <summary>
        /// The shared instance wires in the concrete singletons, JobParser's SNMP collector and DNS
        /// resolution. The constructor takes these as parameters, so other instances can supply
        /// their own.
        /// </summary>
        static readonly JobUploadProcessing Singleton = new JobUploadProcessing(SettingsManager.Instance, JobPosting.Instance, InformationProtectionManager.Instance, JobParser.CollectSnmpInfo, DnsResolveIpAddress);

        public static JobUploadProcessing Instance => Singleton;

        public void Start()
        {
            // The first tick, and so the first pump, comes one interval after Start, not
            // immediately.
            Log.Info("Initial uploads from SpoolQueueTracker starting");

            _jobUploadMonitoringTimer.Start();
        }

        public void Stop()
        {
            _jobUploadMonitoringTimer.Stop();
        }

        void JobUploadMonitoringTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Atomically moves the flag from 0 to 1. A tick that finds 1 skips this round instead
            // of waiting, and the next chance comes a minute later.
            if (Interlocked.CompareExchange(ref jobUploadInProcessing, 1, 0) != 0)
            {
                Log.Info("Uploads from SpoolQueueTracker paused until current upload processing completes");
                return;
            }

            try
            {
                Pump();
            }
            finally
            {
                // Reset in finally, so an exception from Pump cannot leave uploads blocked for
                // good.
                jobUploadInProcessing = 0;
            }
        }

        public void Pump()
        {
            Log.Verbose("Processing uploads from SpoolQueueTracker");

            // Both folders are listed in full before processing starts. A missing folder makes
            // GetFiles throw, and no file is processed in that pass.
            var paths =
                Directory.GetFiles(LocalConfig.Current.SpoolQueueTrackerUploadPath)
                    .Concat(Directory.GetFiles(LocalConfig.Current.SpoolQueueTrackerIppUploadPath))
                    .ToArray();

            Log.Info("Processing {0} jobs found in SpoolQueueTracker", paths.Length);

            foreach (var path in paths)
            {
                ProcessFileUploadNoThrow(path);
            }
        }

        /// <summary>
        /// Handles one record file end to end and lets no exception escape. What happens to the
        /// record depends on where processing fails.
        /// </summary>
        void ProcessFileUploadNoThrow(string fullPath)
        {
            try
            {
                var millisecondsSinceCreated = (DateTime.Now - File.GetCreationTime(fullPath)).TotalMilliseconds;
                var millisecondsSinceModified = (DateTime.Now - File.GetLastWriteTime(fullPath)).TotalMilliseconds;
                // A file created or written less than 500 ms ago is left alone. The IOException
                // reaches the final catch, is only logged, and the file is tried again on the next
                // pass.
                if (millisecondsSinceCreated < 500 || millisecondsSinceModified < 500)
                {
                    throw new IOException(string.Format("not processing {0} as it was created < 500 ms ago", Path.GetFileName(fullPath)));
                }

                var entry = ReadJob_NoThrow(fullPath);

                // A release time other than MinValue marks a held job, which this method never
                // posts. With a 24-hour timeout, a job released at 08:00 UTC yesterday is deleted
                // once 08:00 UTC today has passed; until then the record is untouched.
                if (!entry.ReleaseTime.Equals(DateTime.MinValue))
                {
                    if ((DateTime.UtcNow - entry.ReleaseTime).TotalHours >= Settings.Default().HeldJobPostingTimeOut)
                    {
                        File.Delete(fullPath);
                        Log.Info("Deleting job because release option expired, job's release time {0} (UTC)", entry.ReleaseTime);
                    }
                    else
                    {
                        Log.Verbose("Skip processing job because release option not expired, job's release time {0} (UTC)", entry.ReleaseTime);
                    }
                    return;
                }

                // SNMP data for the destination is collected before any posting decision,
                // including for reprints that are skipped next.
                _jobDestinationSnmpCollector(entry.Job.Destination);

                // In blueprint mode, reprints are not uploaded: only the record is deleted and the
                // job file stays.
                if (LocalConfig.Current.IsBlueprintOperatingMode() && entry.IsReprint)
                {
                    Log.Info("skipping upload for reprint job {0}", entry.Job.Name);
                    File.Delete(fullPath);
                    return;
                }

                // Policy is refreshed only for direct jobs when policy aging is on, keyed by user
                // and device name.
                if (_settingsManager.Settings.PolicyChange.PolicyAging && entry.TransactionType == TransactionType.Direct)
                {
                    _informationProtectionManager.RefreshPolicy(entry.Job.User.UserName, entry.Job.Destination.DeviceName);
                }

                // Throws SocketException when the printer address neither parses nor resolves.
                // That sends processing to the outer catch and keeps the record for a later pass.
                var ipaddress = TryResolveIpAddress(entry.PrinterAddress);
                var spoolqueue = FileSystem.GetShortPathName(entry.Job.PrintProcessor.SpoolQueue);
                var spoolqueue_ippq = PrintOptionsSource.FindIppSecureQueueName(entry.Job);

                // Fills in the agent's local address toward the printer, its server port, and the
                // short spool and IPP secure queue names before posting.
                entry.Job.PrintAgentIp = NetworkHelper.LocalAddressFor(ipaddress).ToString();
                entry.Job.PrintAgentQueuePort = LocalConfig.Current.ServerPort;
                entry.Job.PrintAgentQueueName = spoolqueue;
                entry.Job.PrintAgentQueueNameSecure = spoolqueue_ippq;

                try
                {
                    if (LocalConfig.Current.IsBlueprintServerlessOperatingMode())
                    {
                        // In serverless mode, the job returned by PostJobToBeacon replaces the
                        // entry's job before the regular post.
                        entry.Job = PostJobToBeacon(entry.Job);
                    }

                    // The returned status is not checked, so a rejected job continues down the
                    // same path as a posted one.
                    _jobPosting.PostJob(entry.Job);

                    // With deferred stream posting, a job file already gone from the spool queue
                    // leaves only the record to delete.
                    if (LocalConfig.Current.DeferStreamJobPosting && !File.Exists(entry.Job.JobPath))
                    {
                        File.Delete(fullPath);
                        Log.Warning("Removing {0}, the job file has already been deleted from the spool queue.", Path.GetFileName(fullPath));
                        return;
                    }

                    // Here the record is passed to ChangeToCompleteJob instead of being deleted,
                    // and the job file is left in place.
                    if (LocalConfig.Current.FileLoggingWhenPrintserverRegistered)
                    {
                        ChangeToCompleteJob(entry);
                        return;
                    }

                    File.Delete(fullPath);
                    // Job files are kept whenever message encryption is enabled.
                    if (!Contracts.Message.Encrypt.Enabled) File.Delete(entry.Job.JobPath);

                    Log.Info("Upload succeeded {0}", new FileInfo(fullPath).Name);

                    Profile.Log("upload sucesss {0}", new FileInfo(fullPath).Name);
                    return;

                }
                catch (PostingJobToFendeNorServiceException px)
                {
                    // Fendenor and posting failures are published and then treated as handled.
                    // The upload record is deleted below, so these jobs are not retried.
                    PublishJobUpload(new
                    {
                        jobunid = entry.Job.Id,
                        printer_name = entry.Job.Destination.DeviceName
                    }, px);
                    Log.Info("{0}; job {1} with GUID {3} is durably posted to {2}", px.Message, entry.Job.Name, BeaconService.InstanceOrNull().BaseUrl, entry.Job.Id);
                }
                catch (JobPosting.JobPostingException px)
                {
                    PublishJobUpload(new
                    {
                        jobunid = entry.Job.Id,
                        printer_name = entry.Job.Destination.DeviceName
                    }, px);
                    Log.Info(px.Message);
                }

                // Reached only after one of the two posting exceptions above; the record is
                // removed either way.
                File.Delete(fullPath);

                // A sibling .to_release file keeps the job file: for a job path 42.spl, it looks
                // for 42.to_release in the same folder.
                var to_release = Path.Combine(Path.GetDirectoryName(entry.Job.JobPath), Path.GetFileNameWithoutExtension(entry.Job.JobPath) + ".to_release");

                if (File.Exists(to_release))
                {
                    return;
                }

                // The job file is deleted only when it exists and encryption is off.
                if (File.Exists(entry.Job.JobPath) && !Contracts.Message.Encrypt.Enabled) File.Delete(entry.Job.JobPath);

            }
            catch (SocketException x)
            {
                // Socket, web, pending-job and early posting failures publish an event using the
                // record path as the id. They keep the record file, so the next pass tries it
                // again.
                PublishJobUpload(new
                {
                    jobunid = fullPath,
                    error = x.Message
                }, x);
                Log.Info("Upload error {0}", x);
            }
            catch (WebException x)
            {
                PublishJobUpload(new
                {
                    jobunid = fullPath,
                    error = x.Message
                }, x);
                Log.Info("Upload error {0}", x);
            }
            catch (PendingJobException x)
            {
                PublishJobUpload(new
                {
                    jobunid = fullPath,
                    error = x.Message
                }, x);
                Log.Info("Upload error {0}", x);
            }
            catch (JobPosting.JobPostingException x)
            {
                PublishJobUpload(new
                {
                    jobunid = fullPath,
                    error = x.Message
                }, x);
                Log.Info("Upload error {0}", x);
            }
            catch (Exception x)
            {
                // Any other failure, including the young-file IOException and deserialisation
                // errors, is only logged, and the record is kept.
                Log.Info("Upload error {0}", x);
            }
        }

        /// <summary>
        /// Performs the same enrichment and posting as ProcessFileUploadNoThrow, but touches no
        /// files and catches nothing. Resolution and posting failures go to the caller.
        /// </summary>
        internal void ProcessJobUpload(JobUpload entry)
        {
            var ipaddress = TryResolveIpAddress(entry.PrinterAddress);
            var spoolqueue = FileSystem.GetShortPathName(entry.Job.PrintProcessor.SpoolQueue);
            var spoolqueue_ippq = PrintOptionsSource.FindIppSecureQueueName(entry.Job);

            entry.Job.PrintAgentIp = NetworkHelper.LocalAddressFor(ipaddress).ToString();
            entry.Job.PrintAgentQueuePort = LocalConfig.Current.ServerPort;
            entry.Job.PrintAgentQueueName = spoolqueue;
            entry.Job.PrintAgentQueueNameSecure = spoolqueue_ippq;

            if (LocalConfig.Current.IsBlueprintServerlessOperatingMode())
            {
                entry.Job = PostJobToBeacon(entry.Job);
            }

            _jobPosting.PostJob(entry.Job);

            // When _jobPosting is JobPosting, whose PostJob already sends a fendenor copy while
            // BpServerlessCopy is set, this call makes the service receive the job a second time.
            if (LocalConfig.Current.BpServerlessCopy)
            {
                JobPosting.PostJobToFendeNorService(entry.Job);
            }
        }

        /// <summary>
        /// Reads a record written either gzip-compressed or as plain DataContract XML. The gzip
        /// read is tried first; on any exception the stream is rewound and read again without
        /// decompression. An empty file yields a fresh JobUpload in both paths.
        /// </summary>
        static JobUpload ReadJob_NoThrow(string fullPath)
        {
            using (var stream = new FileStream(fullPath, FileMode.Open))
            {
                try
                {
                    // leaveOpen is true, so disposing the gzip stream after a failure keeps the
                    // file stream usable for the fallback read.
                    using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress, true))
                    {
                        var deserializer = new DataContractSerializer(typeof(JobUpload));
                        var entry = stream.Length == 0 ? new JobUpload() : (JobUpload)deserializer.ReadObject(gzipStream);

                        // A record without a region takes the agent's registered region.
                        entry.DataPrivacyRegion = !string.IsNullOrEmpty(entry.DataPrivacyRegion)
                            ? entry.DataPrivacyRegion
                            : LocalConfig.Current.RegisteredRegionName;
                        return entry;
                    }
                }
                catch (Exception e)
                {
                    var serializer = new DataContractSerializer(typeof(JobUpload));
                    stream.Position = 0;
                    // An exception here is not caught and reaches the caller's handler.
                    var entry = stream.Length == 0 ? new JobUpload() : (JobUpload)serializer.ReadObject(stream);

                    entry.DataPrivacyRegion = !string.IsNullOrEmpty(entry.DataPrivacyRegion)
                        ? entry.DataPrivacyRegion
                        : LocalConfig.Current.RegisteredRegionName;
                    return entry;
                }

            }
        }

        /// <summary>
        /// Tries literal parsing first, then the injected resolver. If both return null, a
        /// SocketException with HostNotFound is thrown.
        /// </summary>
        IPAddress TryResolveIpAddress(string address)
        {
            return
                TryParseIpAddress(address) ??
                _ipAddressResolver(address) ??
                throw new SocketException((int)SocketError.HostNotFound);
        }

        static IPAddress DnsResolveIpAddress(string address)
        {
            try
            {
                Debug.Assert(address != null);
                var addresses = Dns.GetHostAddresses(address);
                // Prefers the first IPv6 address, then the first IPv4 one. Other address families
                // are ignored, and an empty result returns null.
                var result = addresses.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetworkV6) ?? addresses.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
                if (result != null)
                {
                    return result;
                }
            }
            catch (Exception)
            {
                // ignore exceptions here, caller will skip posting the job if IP address can't be resolved
            }

            return null;
        }

        static IPAddress TryParseIpAddress(string address)
        {
            var result = default(IPAddress);

            // Null is parsed as an empty string, which fails and returns null.
            if (!IPAddress.TryParse(address ?? string.Empty, out result))
            {
                return null;
            }

            // Only IPv4 and IPv6 results are accepted.
            if (result.AddressFamily == AddressFamily.InterNetworkV6
                || result.AddressFamily == AddressFamily.InterNetwork) return result;

            return null;
        }

        [DataContract]
        public class JobUpload
        {
            /// <summary>
            /// The release time is stored as a round-trip string under the member name ReleaseTime
            /// and is exposed as a DateTime by the property below.
            /// </summary>
            [DataMember(Name = "ReleaseTime")]
            private string _releaseTime;

            #region Members

            [DataMember]
            public string PrinterAddress { get; set; }
            [DataMember]
            public bool IsReprint { get; set; }
            [DataMember]
            public TransactionType TransactionType { get; set; }

            public DateTime ReleaseTime
            {
                // A missing value reads as 0001-01-01, which callers compare to DateTime.MinValue
                // to mean "not held". A stored UTC time is read back as UTC.
                get => DateTime.Parse(_releaseTime ?? new DateTime(1, 1, 1).ToString("o"), null, System.Globalization.DateTimeStyles.RoundtripKind);
                // Uses the "o" format, which keeps the Kind, so a UTC value reads back as UTC.
                set => _releaseTime = value.ToString("o");
            }

            [DataMember]
            public string DataPrivacyRegion { get; set; }
            [DataMember]
            public string JobMetaData { get; set; }

            [DataMember]
            public Job Job { get; set; }


            #endregion Members
        }
    }
}
