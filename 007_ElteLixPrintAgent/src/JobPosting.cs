/*
 * Sends finished print jobs to the backend that the local operating mode selects: the blueprint
 * server in "bp" mode, the fendenor service in "bps" mode, and Evritro otherwise. When
 * BpServerlessCopy is set, an extra fendenor copy is also sent. PostJob handles one job in order:
 * it may clear copy data, logs the transaction, trims protected fields in place, then dispatches.
 * PostJobBatch trims many jobs and sends them to the blueprint server as per-user batches.
 * PostJobToFendeNorService builds a multipart upload of JSON metadata plus the job file.
 * Configuration comes from SettingsManager.Settings and LocalConfig.Current, so both must be set
 * up before any call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;

using ElteLix.PrintAgent.Communication;
using ElteLix.PrintAgent.Contracts;

using File = System.IO.File;

namespace ElteLix.PrintAgent
{
    public partial class JobPosting : IJobPosting
    {
        /// <summary>
        /// Created once when the type is initialised. The static methods do the work, so this
        /// instance only serves callers that depend on IJobPosting.
        /// </summary>
        static readonly IJobPosting Singleton = new JobPosting();
        public static IJobPosting Instance { get { return Singleton; } }

        /// <summary>
        /// The explicit interface members forward to the static methods of the same name, so calls
        /// through the interface behave exactly like direct static calls.
        /// </summary>
        Status IJobPosting.PostJob(Job job)
        {
            return PostJob(job);
        }

        void IJobPosting.PostJobBatch(IEnumerable<Job> jobs)
        {
            PostJobBatch(jobs);
        }

        /// <summary>
        /// PostJob only ever returns Succeeded or RejectedByServer. Any other blueprint result
        /// falls through to the final Succeeded.
        /// </summary>
        public enum Status
        {
            Succeeded,
            RejectedByServer,
            RetryScheduled
        }

        public static Status PostJob(Job job)
        {
            // With copy tracking off, the copy information is replaced by an empty PageCopies
            // before logging and posting, so no backend receives the original counts.
            if (SettingsManager.Settings.Filtering.CopiesEnabled == false)
            {
                job.PageCopies = new PageCopies();
            }

            // Logged before trimming, so the transaction record is made from the untrimmed job.
            LogTransaction(job);

            // Whitespace-only strings are nulled only in blueprint mode, but protection rules
            // apply in every mode. Trim edits the job in place, so every later post sees the
            // trimmed values.
            var trimmer = new JobTrimmer(SettingsManager.Settings.Filtering.InformationProtection, LocalConfig.Current.IsBlueprintOperatingMode());
            trimmer.Trim(job);

            // The extra fendenor copy is sent before the mode-specific post and its result is
            // ignored. A failed copy never changes the returned status.
            if (LocalConfig.Current.BpServerlessCopy)
            {
                PostJobToFendeNorService(job);
            }

            if (LocalConfig.Current.IsBlueprintOperatingMode())
            {
                var status = PostJobToBlueprint(job);

                // A rejected job returns here, so its user association is only posted to the
                // fendenor service after the server accepted it.
                if (status == Status.RejectedByServer)
                {
                    return status;
                }

                if (job.TransactionType == TransactionType.SecureReleased)
                {
                    PostUserAssociationToFendeNorService(job);
                }
            }
            else if (LocalConfig.Current.IsBlueprintServerlessOperatingMode())
            {
                // In serverless mode the fendenor result is the whole outcome. With
                // BpServerlessCopy also set, the job is posted to the service twice.
                return PostJobToFendeNorService(job) ? Status.Succeeded : Status.RejectedByServer;

            }
            else
            {
                // Any mode other than bp and bps, including an empty OpMode, posts to Evritro.
                PostJobToEvritro(job);
            }

            return Status.Succeeded;
        }

        /// <summary>
        /// Only the two blueprint modes post batches. In any other mode the call returns without
        /// doing anything.
        /// </summary>
        public static void PostJobBatch(IEnumerable<Job> jobs)
        {
            if (LocalConfig.Current.IsBlueprintOperatingMode())
            {
                PostJobBatchToBlueprint(jobs);
                return;
            }

            if (LocalConfig.Current.IsBlueprintServerlessOperatingMode())
            {
                PostJobBatchToBeacon(jobs);
                return;
            }
        }

        /// <summary>
        /// In serverless mode a batch only registers each job's user association. The jobs are
        /// neither trimmed nor uploaded here.
        /// </summary>
        public static void PostJobBatchToBeacon(IEnumerable<Job> jobs)
        {
            foreach (var job in jobs)
            {
                PostUserAssociationToFendeNorService(job);
            }
        }

        public static void PostJobBatchToBlueprint(IEnumerable<Job> jobs)
        {
            // apply trimming to the batch
            foreach (var job in jobs)
            {
                LogTransaction(job);
                // Empty strings are always nulled here, matching PostJob's blueprint-mode
                // trimming.
                var trimmer = new JobTrimmer(SettingsManager.Settings.Filtering.InformationProtection, true);
                trimmer.Trim(job);
            }

            Status status;
            var user_jobs = new List<Job>();
            // The enumerable is walked a second time from a fresh enumerator. It must yield the
            // same job objects in the same order as the trimming pass, or untrimmed jobs get sent.
            var job_enumerator = jobs.GetEnumerator();
            var has_job = job_enumerator.MoveNext();
            // Groups runs of consecutive jobs by user name, using an exact, case-sensitive
            // comparison. The input is not sorted first, so users A, A, B, A produce three
            // requests: [A, A], [B] and [A].
            do
            {
                user_jobs.Clear();
                if (!has_job) break;

                var jobception = job_enumerator.Current;
                var username = jobception.User.UserName;

                // The inner loop ends either at the end of the sequence or with the next user's
                // first job as Current and has_job still true. The outer loop then picks that job
                // up without calling MoveNext again.
                do
                {
                    user_jobs.Add(jobception);
                    has_job = job_enumerator.MoveNext();
                    if (!has_job) break;
                    jobception = job_enumerator.Current;
                } while (jobception.User.UserName == username);

                var blue_jobs = new BluePrintJobs();
                blue_jobs.JobBatch = user_jobs.ToArray();

                try
                {
                    // A failure for one user is caught below and the loop moves on to the next
                    // user. Exceptions of any other type leave the method before
                    // RevokeJobUploadingPermission runs.
                    var result = BlueprintServerPrintJobBatch.Invoke(blue_jobs);

                    if (result.Status == BluePrintJobsResult.Status.Ok)
                    {
                        status = Status.Succeeded;
                        // A successful batch records the V2 protocol in LocalConfig, whose setter
                        // persists it through SaveServerProtocolVersion.
                        LocalConfig.Current.ServerProtocolVersion = SelectProtocol(BlueprintPrintJobBatchV2.RelativeUrl, ApiPrintJobBatchVersionSpecifier.V2);
                    }
                }
                catch (AggregateException ax)
                {
                    // The downgrade exception can arrive wrapped in an AggregateException or bare;
                    // in both forms it is only logged.
                    if (!(ax.InnerException is CommunicationProtocolDowngradeException))
                    {
                        status = Status.RejectedByServer;
                        Log.Info("error posting job batch for user {0}: {1}", username, ax);
                    }
                    else
                    {
                        Log.Info("downgrading the job batch API. This could be a temporary issue such as maybe the server got downgraded.");
                        Log.Info(ax);
                    }
                }
                catch (CommunicationProtocolDowngradeException px)
                {
                    Log.Info("downgrading the job batch API. This could be a temporary issue such as maybe the server got downgraded.");
                    Log.Info(px);
                }
            } while (true);

            // Runs once after all batches, whether or not they succeeded.
            BlueprintJobUploader.RevokeJobUploadingPermission();
        }

        /// <summary>
        /// Uploads one job to the fendenor service as a multipart request of JSON metadata plus the
        /// job file and returns the service's success flag. When the service can't be found, it
        /// publishes an event and returns false without sending anything.
        /// </summary>
        public static bool PostJobToFendeNorService(Job job)
        {
            // Secure-printer details are fetched on demand when the settings hold no name.
            // LocalConfig's own FendeNorerName still wins below whenever it is non-null.
            if (string.IsNullOrEmpty(SettingsManager.Settings.Blueprint.FendeNorerName))
            {
                SettingsManager.UpdateFendeNorerInfo(SettingsManager.Settings.Blueprint.DefaultPrintAgentCertificateId);
            }

            // The cast requires every job passed here to be a FendeNorJob, or a conversion from
            // Job to it; otherwise it throws before anything is sent.
            var s_job = (FendeNorJob)job;
            var beacon = FendeNorService.InstanceOrNull(isCloudBackendEnabledOnDefault: true);
            // An empty string counts as non-null for ??, so an empty LocalConfig name, as
            // ClearUiValues leaves it, still hides the settings name.
            var printer_name = LocalConfig.Current.FendeNorerName ?? SettingsManager.Settings.Blueprint.FendeNorerName;

            if (beacon == null)
            {
                Log.Info("error posting job to beacon, because beacon service couldn't be found");
                // The published failure uses the same owner format as the metadata below, such as
                // "user1@corp", or "user1" when the domain is empty, and is flagged as a
                // serverless copy.
                PublishJobUpload(new
                {
                    jobunid = s_job.Id,
                    printer_name = printer_name,
                    documentcreationdate = s_job.CreatedTime,
                    owner = job.User.UserName + (!string.IsNullOrEmpty(job.User.Domain) ? "@" + job.User.Domain : ""),
                    mimetype = s_job.MetaData.MimeType,
                    serverless_copy = true
                });
                return false;
            }

            using (var job_metadata_stream = new MemoryStream())
            using (var multipart_content = new MultipartFormDataContentPatch())
            {
                // A null or empty path is replaced by Job.Invalid's path before the extension and
                // file-existence checks.
                s_job.JobFilePath = s_job.JobFilePath == null || s_job.JobFilePath.Length == 0 ? Job.Invalid.JobFilePath : s_job.JobFilePath;

                s_job.MetaData.TotalPages = job.TotalPages;
                s_job.MetaData.CreatedTime = s_job.CreatedTime;
                // The extension loses its dot: "job.spl" gives "spl", and a path with no extension
                // gives an empty string.
                s_job.MetaData.FileTypeExtension = Path.GetExtension(s_job.JobFilePath).Replace(".", "");
                s_job.MetaData.Owner = job.User.UserName + (!string.IsNullOrEmpty(job.User.Domain) ? "@" + job.User.Domain : "");
                s_job.MetaData.PrinterName = printer_name;
                s_job.MetaData.Serverless = true;

                // Reset first, so a missing file is reported with size 0 and no hash, whatever the
                // job carried before.
                s_job.MetaData.JobFileSize = 0;
                s_job.MetaData.JobFileHash = null;

                // When the file exists, its size, its UTC creation time and the Base64 SHA-256 of
                // its full contents replace the defaults. CreatedTime then comes from the file
                // rather than from the job.
                if (File.Exists(s_job.JobFilePath))
                {
                    s_job.MetaData.JobFileSize = (new FileInfo(s_job.JobFilePath)).Length;
                    s_job.MetaData.CreatedTime = File.GetCreationTimeUtc(s_job.JobFilePath);
                    var sha256 = SHA256.Create();

                    var filestream = new FileStream(s_job.JobFilePath, FileMode.Open);
                    s_job.MetaData.JobFileHash = Convert.ToBase64String(sha256.ComputeHash(filestream));
                    filestream.Close();
                }

                try
                {
                    // A serialisation failure is only logged. The request is still sent with
                    // whatever the stream holds, which may be nothing.
                    beacon.PutJobMetadataMultipartContent(job_metadata_stream, s_job.MetaData);
                }
                catch (Exception x)
                {
                    Log.Info(x);
                }

                // Rewound so the StreamContent reads the metadata from the start, not from the end
                // where writing left it.
                job_metadata_stream.Position = 0;

                multipart_content.Add(new StreamContent(job_metadata_stream), "application/json", "jobData");

                // Without the file, the request carries only the metadata part.
                if (File.Exists(s_job.JobFilePath))
                {
                    var jobfile = new FileStream(s_job.JobFilePath, FileMode.Open);
                    multipart_content.Add(new StreamContent(jobfile), "application/octet-stream", Path.GetFileName(s_job.JobFilePath));
                }

                // PostJobNoThrow reports failure as false; only success is logged here.
                var succeeded = BeaconService.PostJobNoThrow(beacon, s_job.Id, multipart_content);
                if (succeeded)
                {
                    Log.Info("job {0} uploaded to {1}", s_job.Id, beacon.BaseUrl);
                }

                return succeeded;
            }
        }

        /// <summary>
        /// Updates raw metadata for a job that already exists, identified only by its id. Unlike
        /// PostJobToFendeNorService, the service is looked up with default options.
        /// </summary>
        public static bool PostRawJobToFendeNorService(Guid id, UpdateJobRawDataRequest job)
        {
            if (string.IsNullOrEmpty(SettingsManager.Settings.Blueprint.FendeNorerName))
            {
                SettingsManager.UpdateFendeNorerInfo(SettingsManager.Settings.Blueprint.DefaultPrintAgentCertificateId);
            }

            var beacon = FendeNorService.InstanceOrNull();
            var printer_name = LocalConfig.Current.FendeNorerName ?? SettingsManager.Settings.Blueprint.FendeNorerName;

            if (beacon == null)
            {
                Log.Info("error posting job to beacon, because beacon service couldn't be found");
                // Without a job object, the published failure carries only the id, the printer
                // name and a raw_request_patch flag.
                PublishJobUpload(new
                {
                    jobunid = id,
                    printer_name = printer_name,
                    raw_request_patch = true
                });
                return false;
            }

            var succeeded = BeaconService.UpdateJobRawData(beacon, id, job);
            if (succeeded)
            {
                Log.Info("job {0} raw metadata updated to {1}", id, beacon.BaseUrl);
            }

            return succeeded;
        }

        /// <summary>
        /// Runs postAction when the agent is registered and then clears the offline-upload busy
        /// flag. If the agent is not registered, or the action throws WebException, the action is
        /// stored in the offline job log and the flag is set. Any other exception propagates and
        /// nothing is saved.
        /// </summary>
        static void DoJobPosting(Action postAction)
        {
            var save_job = false;

            try
            {
                if (SettingsManager.IsRegisteredWithPrintServer())
                {
                    postAction();
                    BusyFlag.Clear(BusyFlag.Reasons.OfflineJobUpload);
                    return;
                }

                save_job = true;
                Log.Info("the agent is not registered with print server. Saving the job for posting later");
            }
            catch (WebException x)
            {
                Log.Info("WebException when posting job: {0}", x);
                save_job = true;
            }

            if (!save_job) return;
            // The log is cleaned up and recreated before the action is appended, and the busy flag
            // is raised only after the action is stored.
            OfflineJobs.CleanUpAndRecreateLog();
            OfflineJobs.Log(postAction);
            BusyFlag.Set(BusyFlag.Reasons.OfflineJobUpload);
        }

        /// <summary>
        /// Returns the OpenID login email when it is non-empty, otherwise the user name. A null
        /// user makes the user.UserName read throw, and the catch turns that into null.
        /// </summary>
        public static string GetOpenIdLoginEmailNoThrow(User user)
        {
            try
            {
                return (user == null || user.OpenIdLoginEmail == null || user.OpenIdLoginEmail.Length == 0) ? user.UserName : user.OpenIdLoginEmail;
            }
            catch
            {
                return null;
            }
        }

        public static bool GetIsSecureDirectNoThrow(string printerName)
        {
            if (printerName == null) return false;

            try
            {
                // Names that fail the pattern return false without a server call. Any exception
                // from the call also yields false.
                if (!Constants.FendeNorerNameRegex.IsMatch(printerName)) return false;

                return BlueprintGetIsSecureDirect.Invoke(printerName).IsSecureDirect;
            }
            catch
            {
                return false;
            }
        }
    }
}
