/*
 * Holds pending print-policy and authentication notifications and blocks the print path until the
 * user answers or a timeout passes. A send call converts the notification XML to JSON and stores
 * it in a concurrent dictionary keyed by job, user and domain. It then pushes a launch message to
 * the user's client and waits on that entry's AutoResetEvent. The client polls GetPendingJobs and
 * the detail methods, then answers through SetNotificationResponse or SetAuthenticationResponse,
 * which store results and signal the event. A newer notification for the same key cancels the
 * older one.
 */
namespace ElteLix.PrintAgent.PolicyNotificationService
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using ElteLix.SecurePullPrint.Core;
    using Interop;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using global::SecurePullPrint.Service.Windows;

    public class PolicyNotificationService : IPolicyNotificationService, IPolicyNotificationStore
    {
        /// <summary>
        /// Shared instance. The constructor is public as well, so another instance would have its
        /// own separate dictionary.
        /// </summary>
        public static readonly PolicyNotificationService Instance = new PolicyNotificationService();
        /// <summary>
        /// Uses JobKeyComparer, so user and domain match case-insensitively (Jobkey lowercases
        /// them) while job ids must match exactly.
        /// </summary>
        private ConcurrentDictionary<Jobkey, JobNotification> notifications;
        private static readonly TimeSpan DefaultUiTimeout = TimeSpan.FromMinutes(2);
        private UsersElectronSupport users;

        static PolicyNotificationService()
        {
            // Routes the interop Logger's delegates into the agent log once, before the first use
            // of this type.
            Logger.LogAction = (format, arguments) => Logging.Logger.Log(format, arguments);
            Logger.LogErrorAction = (format, arguments) => Logging.Logger.Error(format, arguments);
            Logger.LogExceptionAction = (exception, format, arguments) => Logging.Logger.Error(exception, format, arguments);
        }

        public PolicyNotificationService()
        {
            users = new UsersElectronSupport();
            notifications = new ConcurrentDictionary<Jobkey, JobNotification>(new JobKeyComparer());
        }

        public void SendPolicyNotification(string user, string domain, string jobId, string notificationXml, out bool cancel)
        {
            // Stays false when the callback never runs. That happens when the client cannot be
            // reached, when the purge timeout is 0 or below -1, or when an exception is caught. A
            // null result, meaning the entry was superseded, counts as cancelled.
            bool cancelled = false;
            SendNotification(user, domain, jobId, notificationXml, null, jn =>
            {
                cancelled = jn?.Cancelled ?? true;
            }, true);

            cancel = cancelled;
        }

        public void SendAuthenticationNotification(string user, string domain, string jobId, string notificationXml, out string userSuppliedId, out string password)
        {
            // Both stay null unless SetAuthenticationResponse stored values before the wait ended.
            // A superseded entry passes null, and the current values are then kept.
            string tempUserId = null, tempPassword = null;
            SendNotification(user, domain, jobId, notificationXml, null, jn =>
            {
                tempPassword = jn?.Password ?? tempPassword;
                tempUserId = jn?.UserSuppliedId ?? tempUserId;
            }, true);
            password = tempPassword;
            userSuppliedId = tempUserId;
        }

        // Send notification request to the SPP client app
        private void SendNotification(string user, string domain, string jobId, string notificationXml, string appArgument, Action<JobNotification> onSuccess, bool hasTimeout)
        {
            // Jobkey lowercases user and domain here and throws if either is null.
            var key = new Jobkey(jobId, user, domain);

            // A still-pending notification for the same key is removed and cancelled. This wakes
            // its waiting thread, which then cannot find its own entry and reports cancelled.
            if (notifications.TryRemove(key, out var previous))
            {
                previous.Cancel();
            }
            var notification = GetJsonFromXml(notificationXml);
            var completionStatus = new AutoResetEvent(false);
            // Parsed from the same XML. It is 0 when the element is missing or not an integer, and
            // 0 sends the call down the cancel branch below.
            var purgeTimeoutMilliseconds = GetPurgeTimeoutMillsecs(notificationXml);
            var jn = new JobNotification(notification, completionStatus, false);
            Logging.Logger.Debug($"Trying to insert into the notification list [jobid = {jobId}, user = {user}, detailed {typeof(JobNotification).GetType().AssemblyQualifiedName}]");
            notifications.TryAdd(key, jn);
            Logging.Logger.Debug($"Add to the pending list [jobid = {jobId}, user = {user}]. Current size = {notifications.Count}");
            
            try
            {
                // Returns false when no client runs for the user. The entry then stays in the
                // dictionary, and the callback does not run.
                var status = LaunchNotification(key, appArgument);

                if (status == false) return;

                JobNotification notificationResult;
                // Only a positive value or -1 takes the wait path, and -1 milliseconds is an
                // infinite wait. Example: 120000 waits up to two minutes, while 0 or -5 is treated
                // as a cancel message for the job.
                if (purgeTimeoutMilliseconds != 0 && purgeTimeoutMilliseconds >= -1)
                {
                    // Wakes on a response, on Cancel or at timeout. The return value is ignored,
                    // so a timeout with no answer is reported as not cancelled.
                    completionStatus.WaitOne(TimeSpan.FromMilliseconds(purgeTimeoutMilliseconds));
                    notificationResult = null;
                    bool cancelled = false;
                    // Removes the entry only if the stored value is still this jn. If a newer
                    // notification replaced it, this fails and the job is reported cancelled.
                    if (notifications.TryRemove(new KeyValuePair<Jobkey, JobNotification>(key, jn)))
                    {
                        notificationResult = jn;
                        cancelled = notificationResult.Cancelled;
                        Logging.Logger.Debug($"Remove from the pending list [jobid = {jobId}, user = {user}]. Current size = {notifications.Count}");
                    }
                    else
                    {
                        cancelled = true;
                        Logging.Logger.Log("Notification is no longer pending [jobid = {0}, user = {1}], current size = {2}", jobId, user, notifications.Count);
                    }

                    if (cancelled)
                    {
                        Logging.Logger.Log("Job [{0}] was cancelled by the user [{1}]", jobId, user);
                    }
                    // Both public callers pass hasTimeout true, so the callback runs on every path
                    // through the wait.
                    if (cancelled || hasTimeout) onSuccess(notificationResult);
                }
                else
                {
                    Logging.Logger.Log($"Did not find {{{Electron.Transfer.TransferExtension.purgeTimeoutMillisecondsElement}}} in the IPP notification, so we believe this job was cancelled.");
                    // The entry removed here is normally the one added at the start of this
                    // method. Any earlier notification for the key was already cancelled there.
                    if (notifications.TryRemove(key, out notificationResult))
                    {
                        notificationResult.Cancel();
                    }
                    else
                    {
                        Logging.Logger.Warning($"We received a job cancel message for {key}, but we could not find that job [jobId = {jobId}, user = {user}]");
                    }
                }
            }
            catch (Exception exception)
            {
                Logging.Logger.Error(exception);
            }
        }

        /// <summary>
        /// Linear scan over all entries, matching the lowercased user and domain and returning only
        /// their job ids.
        /// </summary>
        public string[] GetPendingJobs(string user, string domain)
        {
            Logging.Logger.Log("Got notification poll update from SPP mobile [user = {0}, domain = {1}]", user, domain);
            // Built only to lowercase user and domain. Its null job id is never hashed, because
            // the lookup is a LINQ filter rather than a dictionary lookup.
            var key = new Jobkey(null, user, domain);
            var result = notifications.Where(n => n.Key.User == key.User && n.Key.Domain == key.Domain).Select(n => n.Key.JobId).ToArray();
            return result;
        }

        public JObject GetNotificationDetails(string jobId, string user, string domain)
        {
            Logging.Logger.Log("Got notification detail request update from SPP mobile [jobId = {0}, user = {1}, domain = {2}]", jobId, user, domain);
            return GetNotificationImpl(jobId, user, domain);
        }

        public JObject GetAuthenticationDetails(string jobId, string user, string domain)
        {
            Logging.Logger.Log("Got authentication detail request update from SPP mobile [jobId = {0}, user = {1}, domain = {2}]", jobId, user, domain);
            return GetNotificationImpl(jobId, user, domain);
        }
        
        private JObject GetNotificationImpl(string jobId, string user, string domain)
        {
            var key = new Jobkey(jobId, user, domain);
            // An unknown or already finished job yields an empty JObject rather than null.
            var result = notifications.TryGetValue(key, out var jobNotification) ? jobNotification.Notification : new JObject();
            return result;
        }

        /// <summary>
        /// Cancel sets the flag and then signals; an approval only signals, so the waiting thread
        /// reads Cancelled as false. Unknown keys are only logged.
        /// </summary>
        public void SetNotificationResponse(string jobId, string user, string domain, bool cancel)
        {
            Logging.Logger.Log("Got response for notification from SPP mobile [jobId = {0}, user = {1}, cancel = {2}]", jobId, user, cancel);
            var key = new Jobkey(jobId, user, domain);
            if (notifications.TryGetValue(key, out var jobNotification))
            {
                Logging.Logger.Log($"found notification from [jobId = {jobId}, user = {user}].");
                // cancel mean abort print
                if (cancel)
                {
                    jobNotification.Cancel();
                }
                else
                {
                    jobNotification.completionStatus.Set();
                }
            }
            else
            {
                Logging.Logger.Log($"could not find notification from [jobId = {jobId}, user = {user}].");
            }
        }

        public void SetAuthenticationResponse(string jobId, string user, string domain, string userSuppliedId, string password)
        {
            Logging.Logger.Log("Got reauthentication response from SPP mobile [jobId = {0}, user = {1}, userSuppliedId = {2}]", jobId, user, userSuppliedId);
            var key = new Jobkey(jobId, user, domain);
            if (notifications.TryGetValue(key, out var jobNotification))
            {
                // Values are stored before the event is set, so the waiting thread reads them once
                // it wakes.
                jobNotification.Password = password;
                jobNotification.UserSuppliedId = userSuppliedId;
                jobNotification.completionStatus.Set();
            }
            else
            {
                Logging.Logger.Log($"could not find notification from [jobId = {jobId}, user = {user}].");
            }
        }

        private bool LaunchNotification(Jobkey jobkey, string appArgument)
        {
            // The message carries only user, domain and job id. The client fetches the
            // notification body separately through GetNotificationDetails.
            var responseHash = users.SendMessage(jobkey.User, jobkey.Domain, jobkey.ExeArgs);

            // The reply is looked up by the same lowercased user name that was sent.
            var response = responseHash[jobkey.User];

            Logging.Logger.Debug($"Got response Status: {response.Status}, Code: {response.Code} for user: {jobkey.User}");
            
            if (response.Status == false)
            {
                Logging.Logger.Error($"Can not push message to the user [user = {jobkey.User}, domain = {jobkey.Domain}] since no user client is running, so no popup windows will be displayed, returned code = {response.Code}");
            }

            return response.Status;
        }

        private JObject GetJsonFromXml(string xml)
        {
            // SerializeXNode turns elements into JSON properties, so the JObject mirrors the XML
            // tree with the root element as its single top-level property.
            var doc = System.Xml.Linq.XDocument.Parse(xml);
            var json = Newtonsoft.Json.JsonConvert.SerializeXNode(doc);
            return JObject.Parse(json);
        }

        private int GetPurgeTimeoutMillsecs(string xml)
        {
            var doc = System.Xml.Linq.XDocument.Parse(xml);
            // The element is looked up only under a Notification root in this namespace.
            var ns = System.Xml.Linq.XNamespace.Get("https://eltelix.com/print/notification/1.0");
            var root = doc.Element(ns + "Notification");
            var node = root.Element(ns + Electron.Transfer.TransferExtension.purgeTimeoutMillisecondsElement);
            int purgeTimeoutMilliseconds;
            var s = node?.Value;
            // A missing element or a non-integer value both yield 0.
            if (s == null || !int.TryParse(node.Value, out purgeTimeoutMilliseconds))
            {
                purgeTimeoutMilliseconds = 0;
            }
            Logging.Logger.Log("purgeTimeoutMilliseconds = {0}", purgeTimeoutMilliseconds);
            return purgeTimeoutMilliseconds;
        }

        private class Jobkey
        {
            private string jobId;
            private string user;
            private string domain;

            public Jobkey(string jobId, string user, string domain)
            {
                JobId = jobId;
                // Lowercasing here is what makes every lookup case-insensitive on user and domain.
                User = user.ToLowerInvariant();
                Domain = domain.ToLowerInvariant();
            }

            private static string EncodeParameterArgument(string original)
                => Electron.Transfer.TransferExtension.EncodeParameterArgument(original);

            public string ExeArgs
            {
                // Produces -u "<user>" -d "<domain>" -j "<job>", with each part passed through
                // EncodeParameterArgument before quoting.
                get => $"-u \"{EncodeParameterArgument(User)}\" -d \"{EncodeParameterArgument(Domain)}\" -j \"{EncodeParameterArgument(JobId)}\"";
            }

            public string JobId
            {
                get => this.jobId;
                private set => this.jobId = value;
            }

            public string User
            {
                get => this.user;
                private set => this.user = value;
            }

            public string Domain
            {
                get => this.domain;
                private set => this.domain = value;
            }
        }

        private class JobKeyComparer : IEqualityComparer<Jobkey>
        {
            public JobKeyComparer()
            {
            }

            /// <summary>
            /// Ordinal comparison. Case-insensitivity comes only from the lowercasing in Jobkey.
            /// </summary>
            public bool Equals(Jobkey x, Jobkey y)
            {
                return x.JobId == y.JobId &&
                       x.User == y.User &&
                       x.Domain == y.Domain;
            }

            public int GetHashCode(Jobkey obj)
            {
                // XOR of the three string hashes. Keys stored in the dictionary therefore need a
                // non-null JobId.
                return obj.JobId.GetHashCode() ^
                       obj.User.GetHashCode() ^
                       obj.Domain.GetHashCode();
            }
        }

        private class JobNotification
        {
            private JObject notification;
            private string notificationJson;
            private AutoResetEvent completionEvent;
            private bool cancelled;
            private string userSuppliedId;
            private string password;

            /// <summary>
            /// Every notification starts with Cancelled false, whatever value is passed as cancel.
            /// </summary>
            public JobNotification(JObject notification, AutoResetEvent completionStatus, bool cancel)
            {
                Notification = notification;
                // JSON text captured once at construction. Later changes to Notification are not
                // reflected in it.
                NotificationJson = JsonConvert.SerializeObject(notification);
                this.completionStatus = completionStatus;
                Cancelled = false;
            }

            /// <summary>
            /// The flag is set before signalling, so the woken waiter always reads Cancelled as
            /// true.
            /// </summary>
            public void Cancel()
            {
                Cancelled = true;
                completionStatus.Set();
            }

            public JObject Notification
            {
                get => this.notification;
                private set => this.notification = value;
            }

            public string NotificationJson
            {
                get => this.notificationJson;
                private set => this.notificationJson = value;
            }

            /// <summary>
            /// The same event object the sending thread waits on; responses and Cancel set it to
            /// release that thread.
            /// </summary>
            public AutoResetEvent completionStatus
            {
                get => this.completionEvent;
                private set => this.completionEvent = value;
            }

            public bool Cancelled
            {
                get => this.cancelled;
                private set => this.cancelled = value;
            }

            public string UserSuppliedId
            {
                get => this.userSuppliedId;
                set => this.userSuppliedId = value;
            }

            public string Password
            {
                get => this.password;
                set => this.password = value;
            }
        }
    }
}
