using ElteLix.Library;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ElteLix.PrintAgent.PrintTracker
{
    /// <summary>
    /// Watches queues for new print jobs.
    /// </summary>
    internal class PrintJobWatcher : PollingMonitor
    {
        //  constants

        private const int DefaultMaxPrintJobProcessingFailures = 5;
        private const int DefaultStalledJobCheckInterval = 3;
        private const int MaxRemoveJobGraceCount = 2;
        private const int RefreshEventMonitoringInterval = 5;

        //  fields

        private Dictionary<string, Dictionary<int, JobState>> activeJobs;
        private DateTime lastRefreshTime = DateTime.MinValue;
        private int maxPrintJobProcessingFailures = DefaultMaxPrintJobProcessingFailures;
        private PrinterChangeMonitor printerChangeMonitor;
        private Dictionary<string, object> queueInfoLocks;
        private int refreshEventMonitoringCount;
        private int stalledJobCheckInterval = DefaultStalledJobCheckInterval;
        private IDictionary<string, PrintJobStatus> stalledJobPurgeStates;
        private List<string> watchedQueues;

        //  constructors & destructor

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="defaultPollPeriod">
        /// The defailt period for the polling timer.
        /// </param>
        public PrintJobWatcher(TimeSpan defaultPollPeriod) : base(defaultPollPeriod)
        {
            activeJobs = new Dictionary<string, Dictionary<int, JobState>>();
            watchedQueues = new List<string>();
            printerChangeMonitor = new PrinterChangeMonitor();
            printerChangeMonitor.PrintJobInformationChange += OnPrinterChangeMonitorPrintJobInformationChange;
            queueInfoLocks = new Dictionary<string, object>();
            stalledJobPurgeStates = new Dictionary<string, PrintJobStatus>();
        }

        //  public methods

        /// <summary>
        /// Adds one or more queues to be watched.
        /// </summary>
        /// <param name="queueNames">
        /// The names of the queues.
        /// </param>
        public void AddWatchedQueues(params string[] queueNames)
        {
            // Validation and starting the spooler monitor happen before the name is added, so a
            // queue that is not valid or does not keep printed jobs throws and is never watched.
            // Queues earlier in the same call stay added.
            lock (watchedQueues)
            {
                foreach (string queueName in queueNames)
                {
                    Log.ReportDebug(5, "[PrintJobWatcher.AddWatchedQueues] Adding queue '{0}'.", queueName);
                    ValidateWatchedQueue(queueName);
                    printerChangeMonitor.StartMonitoringPrinter(queueName,
                        PrinterChanges.AddJob | PrinterChanges.DeleteJob,
                        null,
                        new JobNotifyField[1]
                        {
                            JobNotifyField.Status
                        });
                    watchedQueues.Add(queueName);
                    lock (queueInfoLocks)
                        queueInfoLocks[queueName.ToUpper(CultureInfo.CurrentCulture)] = new object();
                }
                // Starting the timer on every call that leaves queues watched is relied on being
                // harmless when it is already running.
                if (watchedQueues.Count > 0)
                    StartTimer(null);
            }
        }

        /// <summary>
        /// Disposes of the timer object.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> is the Dispose method was called directly;
        /// <c>false</c> if the finalizer called it.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Queues are removed before the change monitor is disposed, because removal
                    // calls StopMonitoringPrinter on it.
                    RemoveAllWatchedQueues();
                    if (printerChangeMonitor != null)
                    {
                        printerChangeMonitor.Dispose();
                        printerChangeMonitor = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Called when a new print job is deteced in a queue.
        /// </summary>
        /// <param name="e">
        /// A <see cref="PrintJobEventArgs"/> object that specifies the
        /// event arguments.
        /// </param>
        protected virtual void OnNewPrintJob(PrintJobEventArgs e)
        {
            Log.ReportDebug(10, "[PrintJobWatcher.OnNewPrintJob] New print job with ID {0} detected for printer '{1}'.",
                e.JobId, e.PrinterName);
            // Listeners are invoked asynchronously, so the poll thread and notification thread are
            // not blocked by job handling.
            EventHelper.InvokeAsync(NewPrintJob, this, e);
        }

        /// <summary>
        /// Called when a polling attempt is made.
        /// </summary>
        /// <param name="state">
        /// Always <c>null</c>.
        /// </param>
        protected override void OnPollTimer(object state)
        {
            int newJobCount = EnumeratePrintJobs();
            // Finding new jobs by polling suggests notifications may have been missed, so a
            // refresh is requested.
            if (newJobCount > 0)
            {
                Log.ReportDebug(5, $"[PrintJobWatcher.OnPollTimer] {newJobCount} new print jobs detected in poll timer, will RefreshEventMonitoring ...");
                RefreshEventMonitoring();
            }
        }

        /// <summary>
        /// Handles the PrintJobInformationChange event of the
        /// printerChangeMonitor object.
        /// </summary>
        /// <param name="sender">
        /// The object that raised the event.
        /// </param>
        /// <param name="e">
        /// A <see cref="PrintJobInformationChangeEventArgs"/> object that
        /// specifies the event arguments.
        /// </param>
        private void OnPrinterChangeMonitorPrintJobInformationChange(object sender, PrintJobInformationChangeEventArgs e)
        {
            if (JobNotifyField.Status == e.ChangedField)
            {
                // The list is created if missing, since a notification can arrive before the first
                // poll has seen the queue.
                Dictionary<int, JobState> jobStateList = GetQueueJobStateList(e.PrinterName, true);

                bool deleted = false;
                lock (jobStateList)
                {
                    JobState jobState = GetJobStateNullIfNotFound(jobStateList, e.JobId);
                    deleted = jobState != null && jobState.Deleted;
                }
                if (deleted)
                    Log.ReportDebug(10,
                        "[PrintJobWatcher.OnPrinterChangeMonitorPrintJobInformationChange] Job ID {0} for printer '{1}' has been marked as deleted.",
                        e.JobId, e.PrinterName);

                // A job already marked deleted is not marked again; otherwise a deleted or pending
                // deletion status records the deletion, and only a printed status leads to a
                // single-job inspection.
                if (!deleted && CheckJobDeletedOrPendingDeletionStatus(e.ChangedInfo.Status))
                    SignalJobDeletion(e.PrinterName, e.JobId, e.ChangedInfo.Status);
                else if (CheckJobPrintedStatus(e.ChangedInfo.Status, deleted))
                    EnumeratePrintJobs(e.PrinterName, e.JobId);

                // The entry is dropped only when the status is fully Deleted, so a pending
                // deletion keeps its state until the spooler finishes.
                if (CheckJobDeletedStatus(e.ChangedInfo.Status))
                    RemoveJobFromList(e.PrinterName, e.JobId);
            }
        }

        /// <summary>
        /// Notify this object that the specified job has been processed.
        /// </summary>
        /// <param name="printerName">
        /// The name of the queue in which the job resides.
        /// </param>
        /// <param name="jobId">
        /// The ID of the job.
        /// </param>
        public void PrintJobProcessed(string printerName, int jobId)
        {
            Log.ReportDebug(10, "[PrintJobWatcher.PrintJobProcessed] Job ID {0} for printer '{1}' has been processed.",
                jobId, printerName);

            try
            {
                DeleteJob(printerName, jobId);
            }
            catch (Exception e) //  safeguard
            {
                Log.ReportError("[PrintJobWatcher.PrintJobProcessed] Error: Failed to delete the print job with ID {0} from the queue '{1}'.  {2}",
                    jobId, printerName, e.Message);
                Log.ReportException(e);
            }
        }

        /// <summary>
        /// Notify this object that an error occurred while while processing
        /// the specified job.
        /// </summary>
        /// <param name="printerName">
        /// The name of the queue in which the job resides.
        /// </param>
        /// <param name="jobId">
        /// The ID of the job.
        /// </param>
        public void PrintJobProcessedWithErrors(string printerName, int jobId)
        {
            Log.ReportDebug(10, "[PrintJobWatcher.PrintJobProcessedWithErrors] Job ID {0} for printer '{1}' has been processed with errors.",
                jobId, printerName);

            Dictionary<int, JobState> jobStateList = GetQueueJobStateList(printerName, false);
            int failureCount = 0;
            lock (jobStateList)
            {
                JobState jobState = GetJobStateThrowIfNotFound(jobStateList, jobId);
                // The increment is done under the list lock so concurrent failure reports for one
                // job each count once.
                failureCount = ++jobState.FailureCount;
            }
            // On reaching the limit, 5 by default, the job is deleted so it is no longer reported;
            // a job with no recorded state throws before this point.
            if (failureCount >= MaxPrintJobProcessingFailures)
            {
                Log.ReportWarning("[PrintJobWatcher.PrintJobProcessedWithErrors] Processing for job ID {0} for printer '{1}' has failed {2} time(s).  The job will be ignored.",
                    jobId, printerName, failureCount);
                DeleteJob(printerName, jobId);
            }
        }

        /// <summary>
        /// Forces the watcher to attempt to refresh the event monitoring
        /// against our watched queues.
        /// </summary>
        public void RefreshEventMonitoring()
        {
            // Refreshes are limited to one per minute, however often they are requested by the
            // poll counter or by new jobs.
            if (printerChangeMonitor != null && DateTime.Now - lastRefreshTime > TimeSpan.FromMinutes(1))
            {
                lastRefreshTime = DateTime.Now;
                printerChangeMonitor.RefreshMonitoring();
            }
        }

        /// <summary>
        /// Removes all watched queues.
        /// </summary>
        public void RemoveAllWatchedQueues()
        {
            // The timer is stopped first so no poll starts work on queues being removed.
            StopTimer();
            string[] watchedQueues;
            lock (this.watchedQueues)
            {
                watchedQueues = new string[this.watchedQueues.Count];
                this.watchedQueues.CopyTo(watchedQueues, 0);
            }
            RemoveWatchedQueues(watchedQueues);
        }

        /// <summary>
        /// Removes one or more queues from the list of queues to be watched.
        /// </summary>
        /// <param name="queueNames">
        /// The names of the queues.
        /// </param>
        public void RemoveWatchedQueues(params string[] queueNames)
        {
            lock (watchedQueues)
            {
                foreach (string queueName in queueNames)
                {
                    Log.ReportDebug(5, "[PrintJobWatcher.RemoveWatchedQueues] Removing queue '{0}'.",
                        queueName);

                    int index = Utilities.FindIndexCaseInsensitive(watchedQueues, queueName);
                    if (index >= 0)
                        watchedQueues.RemoveAt(index);

                    string key = queueName.ToUpper(CultureInfo.CurrentCulture);
                    // Dropping a queue's job list and lock entry makes later deletes and
                    // enumerations for it return early or throw instead of touching the spooler.
                    lock (activeJobs)
                        activeJobs.Remove(key);
                    printerChangeMonitor.StopMonitoringPrinter(queueName);
                    lock (queueInfoLocks)
                        queueInfoLocks.Remove(key);
                }
                if (watchedQueues.Count == 0)
                    StopTimer();
            }
        }

        //  private methods

        /// <summary>
        /// Checks if the specified job information indicates that a job
        /// has been deleted.
        /// </summary>
        /// <param name="status">
        /// The current status of the print job.
        /// </param>
        /// <returns>
        /// <c>true</c> if the job has been deleted; <c>false</c> if not.
        /// </returns>
        private static bool CheckJobDeletedStatus(PrintJobStatus status)
        {
            return (PrintJobStatus.Deleted == (PrintJobStatus.Deleted & status));
        }

        /// <summary>
        /// Checks if the specified job information indicates that a job
        /// has been deleted or is pending deletion.
        /// </summary>
        /// <param name="status">
        /// The current status of the print job.
        /// </param>
        /// <returns>
        /// <c>true</c> if the job has been deleted or has been marked
        /// as pending deletion; <c>false</c> if not.
        /// </returns>
        private static bool CheckJobDeletedOrPendingDeletionStatus(PrintJobStatus status)
        {
            return (PrintJobStatus.Deleted == (PrintJobStatus.Deleted & status) ||
                PrintJobStatus.PendingDeletion == (PrintJobStatus.PendingDeletion & status));
        }

        /// <summary>
        /// Checks if the specified job information indicates that a job
        /// has been printed.
        /// </summary>
        /// <param name="status">
        /// The current status of the print job.
        /// </param>
        /// <param name="deleted">
        /// The job was determined to have been deleted.
        /// </param>
        /// <returns>
        /// <c>true</c> if the job has been printed; <c>false</c> if not.
        /// </returns>
        private static bool CheckJobPrintedStatus(PrintJobStatus status, bool deleted)
        {
            // Printed means not printing, and either exactly Complete or carrying the Printed
            // flag; a job known to be deleted never counts as printed, so it is never reported
            // again.
            return (!deleted && ((!status.HasFlag(PrintJobStatus.Printing)) &&
                (PrintJobStatus.Complete == status || status.HasFlag(PrintJobStatus.Printed))));
        }

        /// <summary>
        /// Checks if the specified job information indicates that a job
        /// is likely stalled.
        /// </summary>
        /// <param name="state">
        /// The current state of the job.
        /// </param>
        /// <param name="jobInfo">
        /// The current job informtion for the job.
        /// </param>
        /// <returns>
        /// <c>true</c> if the job appears stalled; <c>false</c> if it appears
        /// to be activly printing.
        /// </returns>
        private bool CheckStalledJob(JobState state, PrintJobInformation jobInfo)
        {
            bool stalledJob = false;
            // A job this watcher already marked deleted that still shows only Complete is treated
            // as canceled and deleted again.
            if (state.Deleted && jobInfo.Status == PrintJobStatus.Complete)
            {
                Log.ReportDebug(5, "[PrintJobWatcher.CheckStalledJob] Job ID {0} for queue '{1}' is being considered a canceled job.",
                    jobInfo.JobId, jobInfo.PrinterName);
                stalledJob = true;
            }

            if (!stalledJob)
            {
                foreach (KeyValuePair<string, PrintJobStatus> purgeState in StalledJobPurgeStates)
                {
                    // The match is on the whole status value, not on single flags, so a status
                    // with any extra flag set is not treated as stalled.
                    if (purgeState.Value == jobInfo.Status)
                    {
                        Log.ReportDebug(5, "[PrintJobWatcher.CheckStalledJob] Job ID {0} for queue '{1}' is being considered stalled because its status is {2} (0x{2:x}) [{3}].",
                            jobInfo.JobId, jobInfo.PrinterName, purgeState.Value, purgeState.Key);
                        stalledJob = true;
                        break;
                    }
                }
            }

            if (!stalledJob)
            {
                Log.ReportDebug(5, "[PrintJobWatcher.CheckStalledJob] Job ID {0} for queue '{1}' has a status of {2} (0x{2:x}), which is not recognized as a stalled status.  Ignoring.",
                    jobInfo.JobId, jobInfo.PrinterName, jobInfo.Status);
            }
            return stalledJob;
        }

        /// <summary>
        /// Deletes a print job.
        /// </summary>
        /// <param name="printerName">
        /// The name of the printer.
        /// </param>
        /// <param name="jobId">
        /// The job ID number.
        /// </param>
        private void DeleteJob(string printerName, int jobId)
        {
            object queueLock;
            // A queue removed from watching has no lock entry; the delete is then skipped with a
            // warning instead of failing.
            if (!GetQueueInfoLock(printerName, out queueLock))
            {
                Log.ReportWarning("[PrintJobWatcher.DeleteJob] Job ID {0} for printer '{1}' has been deleted, but the queue is no longer being monitored.",
                    jobId, printerName);
                return;
            }

            Dictionary<int, JobState> jobStateList = GetQueueJobStateList(printerName, false);

            PrintJobInformation jobInfo;
            lock (jobStateList)
            {
                // The job is marked deleted before the spooler call, so a notification raised by
                // the delete finds it already marked and does not record it again or report it.
                GetJobStateThrowIfNotFound(jobStateList, jobId).Deleted = true;
            }

            // Spooler reads and deletes for one queue are serialised on that queue's lock so they
            // do not run while that queue is being listed.
            lock (queueLock)
            {
                if (GetPrintJobInformation(printerName, jobId, true, out jobInfo))
                    jobInfo.Delete();
            }

            Log.ReportDebug(10, "[PrintJobWatcher.DeleteJob] Deleted job ID {0} for printer '{1}' from queue.",
                jobId, printerName);
        }

        /// <summary>
        /// Enumerates print jobs on all queues that are available to be
        /// monitored.
        /// </summary>
        private int EnumeratePrintJobs()
        {
            // The queue names are copied under the lock so that enumeration, which calls the
            // spooler, does not hold the watched-queue lock.
            String[] watchedQueues;
            lock (this.watchedQueues)
            {
                watchedQueues = new string[this.watchedQueues.Count];
                this.watchedQueues.CopyTo(watchedQueues, 0);
            }

            // Every fifth poll asks for a refresh of the change notifications, subject to the
            // one-minute limit.
            if (++refreshEventMonitoringCount % RefreshEventMonitoringInterval == 0)
                RefreshEventMonitoring();

            int jobCount = 0;

            foreach (string printerName in watchedQueues)
            {
                jobCount += EnumeratePrintJobs(printerName, null);
                // Old entries are pruned after each queue's enumeration, so a job seen in this
                // pass has its grace count raised in the same poll.
                RemoveOldPrintJobs(printerName);
            }
            return jobCount;
        }

        /// <summary>
        /// Enumerates the print jobs on a specified queue.
        /// </summary>
        /// <param name="queueName">
        /// The name of the queue to enumerate.
        /// </param>
        /// <param name="jobId">
        /// The specific job ID to inspect; <c>null</c> if all jobs are to
        /// be inspected.
        /// </param>
        private int EnumeratePrintJobs(string queueName, int? jobId)
        {
            if (jobId.HasValue)
                Log.ReportDebug(10, "[PrintJobWatcher.EnumeratePrintJobs] Inspecting print job with ID {0} in queue '{1}'.", jobId.Value, queueName);
            else
                Log.ReportDebug(10, "[PrintJobWatcher.EnumeratePrintJobs] Enumerating print jobs for queue '{0}'.", queueName);

            if (!PrinterInformation.IsValidPrinter(queueName))
            {
                Log.ReportWarning("[PrintJobWatcher.EnumeratePrintJobs] The queue '{0}' is not valid.", queueName);
                return 0;
            }

            int jobsIndex = 0;
            ICollection<PrintJobInformation> jobsInfo;
            var newPrintJobs = new List<int>();
            try
            {
                object queueLock;
                Dictionary<int, JobState> jobStateList;
                do
                {
                    if (!GetQueueInfoLock(queueName, out queueLock))
                        return 0;

                    lock (queueLock)
                    {
                        if (jobId.HasValue)
                        {
                            jobsInfo = new List<PrintJobInformation>();
                            PrintJobInformation jobInfo;
                            if (GetPrintJobInformation(queueName, jobId.Value, true, out jobInfo))
                                jobsInfo.Add(jobInfo);
                        }
                        else
                            jobsInfo = PrintJobInformation.ListPrintJobs(queueName, jobsIndex, 10);
                    }

                    // Each page after the first starts just past the last job of the previous
                    // page: with pages of 10 the index moves by 10, so each job is read once per
                    // poll.
                    jobsIndex += jobsInfo.Count;
                    jobStateList = GetQueueJobStateList(queueName, true);
                    foreach (PrintJobInformation jobInfo in jobsInfo)
                    {
                        int jobInfoJobId = jobInfo.JobId;

                        bool jobCreated;
                        int lastStatusCount;
                        int failureCount;

                        JobState jobState;
                        bool isDeleted;

                        lock (jobStateList)
                        {
                            jobState = GetJobStateCreateIfNotFound(jobStateList, jobInfoJobId, jobInfo.Status, out jobCreated);

                            // track the number of times we've hit the same status
                            if (jobState.LastStatus != jobInfo.Status)
                            {
                                jobState.LastStatus = jobInfo.Status;
                                jobState.LastStatusCount = 1;
                            }
                            else if (jobState.LastStatusCount < StalledJobCheckInterval)
                            {
                                ++jobState.LastStatusCount;
                            }

                            failureCount = jobState.FailureCount;
                            // The count is copied before the reset below, so the checks after the
                            // lock see the value that reached the interval, while the stored value
                            // already starts the next cycle.
                            lastStatusCount = jobState.LastStatusCount;
                            isDeleted = jobState.Deleted;

                            if (jobState.LastStatusCount >= StalledJobCheckInterval)
                                jobState.LastStatusCount = 1;
                        }

                        bool isPrinted = CheckJobPrintedStatus(jobInfo.Status, isDeleted);
                        if (isPrinted)
                        {
                            // A printed job is reported when first seen, when its status has just
                            // changed (count 1), or after a handling failure so listeners retry
                            // it. With an interval of 3 and an unchanged printed status, the count
                            // cycles 2, 3, 1, so an unhandled job is reported again every third
                            // poll.
                            if (jobCreated || (lastStatusCount == 1) || failureCount > 0)
                                newPrintJobs.Add(jobInfoJobId);
                        }
                        else if (lastStatusCount >= StalledJobCheckInterval && CheckStalledJob(jobState, jobInfo))
                        {
                            Log.ReportWarning("[PrintJobWatcher.EnumeratePrintJobs] Deleting apparently stalled job with ID {0} from queue '{1}'.",
                                jobInfoJobId, queueName);
                            DeleteJob(queueName, jobInfoJobId);
                        }
                    }
                } while (!jobId.HasValue && 10 == jobsInfo.Count);
            }
            catch (Exception e) //  safeguard (!)
            {
                Log.ReportError("[PrintJobWatcher.EnumeratePrintJobs] Error: Failed to enumerate print jobs for the queue '{0}'.  {1}",
                    queueName, e.Message);
                Log.ReportException(e);
            }

            // Listeners are notified after all locks are released and after the whole queue is
            // read; jobs found before an error are still reported.
            foreach (int pjId in newPrintJobs)
            {
                OnNewPrintJob(new PrintJobEventArgs(queueName, pjId));
            }
            return newPrintJobs.Count;
        }

        /// <summary>
        /// Gets a JobState for a given job from the specified list of job
        /// states.
        /// </summary>
        /// <param name="jobStateList">
        /// The list of job states.
        /// </param>
        /// <param name="jobId">
        /// The job ID number.
        /// </param>
        /// <param name="createNew">
        /// <c>true</c> if a new state structure should be created if
        /// no state structure currently exists for the job; <c>false</c>
        /// if not.
        /// </param>
        /// <param name="throwIfNotFound">
        /// <c>true</c> if an exception should be thrown if the job state
        /// cannot be found; <c>false</c> if not.
        /// </param>
        /// <param name="created">
        /// <c>true</c> if a new job state was created to satisfy this
        /// request; <c>false</c> if not.
        /// </param>
        private static JobState GetJobState(Dictionary<int, JobState> jobStateList, int jobId,
            PrintJobStatus? currentStatus, bool createNew, bool throwIfNotFound, out bool created)
        {
            // Callers already hold this list's lock; taking it again is allowed since Monitor
            // locks are re-entrant.
            if (jobStateList == null)
                throw new ArgumentNullException(nameof(jobStateList));
            created = false;
            JobState jobState = null;
            lock (jobStateList)
            {
                if (!jobStateList.TryGetValue(jobId, out jobState))
                {
                    if (createNew)
                    {
                        // A new entry needs the job's status so its status count starts from a
                        // real value.
                        if (!currentStatus.HasValue)
                            throw new ArgumentNullException(nameof(currentStatus));
                        jobStateList[jobId] = jobState = new JobState(jobId, currentStatus.Value);
                        created = true;
                    }
                    else if (throwIfNotFound)
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                            Resources.SR.ErrorNoJobStateForPrintJob, jobId));
                }
            }
            return jobState;
        }

        private static JobState GetJobStateCreateIfNotFound(Dictionary<int, JobState> jobStateList, int jobId,
            PrintJobStatus currentStatus, out bool created)
        {
            return GetJobState(jobStateList, jobId, currentStatus, true, false, out created);
        }

        private static JobState GetJobStateNullIfNotFound(Dictionary<int, JobState> jobStateList, int jobId)
        {
            bool created;
            return GetJobState(jobStateList, jobId, null, false, false, out created);
        }

        private static JobState GetJobStateThrowIfNotFound(Dictionary<int, JobState> jobStateList, int jobId)
        {
            bool created;
            return GetJobState(jobStateList, jobId, null, false, true, out created);
        }

        /// <summary>
        /// Gets the full printer information for a specified job.
        /// </summary>
        /// <param name="queueName">
        /// The queue in which the job resides.
        /// </param>
        /// <param name="jobId">
        /// The ID of the job.
        /// </param>
        /// <param name="logError">
        /// If there was an error, <c>true</c> to log the error; <c>false</c>
        /// if not.
        /// </param>
        /// <param name="jobInfo">
        /// If successful, the information for the job; otherwise,
        /// <c>null</c>.
        /// </param>
        /// <returns>
        /// <c>true</c> if the information was successfully obtained;
        /// <c>false</c> if insufficient information exists to satisfy
        /// the request.
        /// </returns>
        private static bool GetPrintJobInformation(string queueName, int jobId,
            bool logError, out PrintJobInformation jobInfo)
        {
            bool success = false;
            jobInfo = null;
            try
            {
                // Any failure reading the job, including a job that no longer exists, becomes a
                // false result rather than an exception.
                jobInfo = PrintJobInformation.GetPrintJobInformation(queueName, jobId, logError);
                success = true;
            }
            catch (Exception e) //  safeguard (!)
            {
                if (logError)
                {
                    Log.ReportError("[PrintJobWatcher.GetPrintJobInformation] Unable to get print job information for job ID {0} in queue '{1}': {2}",
                        jobId, queueName, e.Message);
                    Log.ReportException(e);
                }
            }
            return success;
        }

        /// <summary>
        /// Gets the lock object for a specified queue.
        /// </summary>
        /// <param name="queueName">
        /// The name of the queue.
        /// </param>
        /// <param name="infoLock">
        /// If successful, the lock interface for the queue; otherwise
        /// <c>null</c>.
        /// </param>
        /// <returns>
        /// <c>true</c> if the lock object was found; <c>false</c> if the
        /// queue is no longer being monitored.
        /// </returns>
        private bool GetQueueInfoLock(string queueName, out object infoLock)
        {
            bool success = false;
            lock (queueInfoLocks)
            {
                if (queueInfoLocks.TryGetValue(queueName.ToUpper(CultureInfo.CurrentCulture), out infoLock))
                    success = true;
                else
                    Log.ReportWarning("[PrintJobWatcher.GetQueueInfoLock] The queue '{0}' is no longer being monitored.",
                        queueName);
            }
            return success;
        }

        /// <summary>
        /// Gets the job state list for a given queue.
        /// </summary>
        /// <param name="queueName">
        /// The name of the queue.
        /// </param>
        /// <param name="createNew">
        /// <c>true</c> if a new job state list should be created if
        /// no list currently exists for the queue; <c>false</c> if not.
        /// </param>
        /// <returns>
        /// The job state list.
        /// </returns>
        private Dictionary<int, JobState> GetQueueJobStateList(string queueName, bool createNew)
        {
            Dictionary<int, JobState> jobStateList;

            lock (activeJobs)
            {
                string key = queueName.ToUpper(CultureInfo.CurrentCulture);
                if (!activeJobs.TryGetValue(key, out jobStateList))
                {
                    if (createNew)
                        activeJobs[key] = jobStateList = new Dictionary<int, JobState>();
                    else
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                            Resources.SR.ErrorNoJobsRecordedForPrintQueue, queueName));
                }
            }

            return jobStateList;
        }

        /// <summary>
        /// Removes the specified job from the job list.
        /// </summary>
        /// <param name="printerName">
        /// The name of the printer.
        /// </param>
        /// <param name="jobId">
        /// The ID of the job.
        /// </param>
        private void RemoveJobFromList(string printerName, int jobId)
        {
            Log.ReportDebug(10, "[PrintJobWatcher.RemoveJobFromList] Removing job ID {0} for printer '{1}'.",
                jobId, printerName);

            Dictionary<int, JobState> jobStateList = GetQueueJobStateList(printerName, false);
            lock (jobStateList)
            {
                jobStateList.Remove(jobId);
            }
        }

        /// <summary>
        /// Removes 'orphaned' items that have been logically deleted from the
        /// print queue.
        /// </summary>
        /// <param name="printerName">
        /// The name of the printer for which orphaned items are to be
        /// removed.
        /// </param>
        private void RemoveOldPrintJobs(string printerName)
        {
            Dictionary<int, JobState> jobStateList = GetQueueJobStateList(printerName, true);
            lock (jobStateList)
            {
                Log.ReportDebug(10, "[PrintJobWatcher.RemoveOldPrintJobs] {0} job(s) in list for queue '{1}'.",
                    jobStateList.Count, printerName);

                var toRemove = new List<int>();
                foreach (KeyValuePair<int, JobState> state in jobStateList)
                {
                    int jobId = state.Key;
                    // An entry becomes a removal candidate only after at least
                    // MaxRemoveJobGraceCount polls, so with a limit of 2 a job is first looked at
                    // on its second poll.
                    if (++state.Value.RemoveJobGraceCount >= MaxRemoveJobGraceCount)
                    {
                        bool deleted = state.Value.Deleted;
                        object queueLock;
                        if (GetQueueInfoLock(printerName, out queueLock))
                        {
                            lock (queueLock)
                            {
                                PrintJobInformation jobInfo;
                                // If the spooler can still describe the job, its live status
                                // decides; if the lookup fails, the job is no longer readable and
                                // the stored Deleted mark decides.
                                if (GetPrintJobInformation(printerName, jobId, false, out jobInfo))
                                    deleted = CheckJobDeletedStatus(jobInfo.Status);
                            }
                        }
                        if (deleted)
                            toRemove.Add(jobId);
                    }
                }

                // Removal waits until the loop ends, since a Dictionary cannot be changed while it
                // is being enumerated.
                for (int index = 0; index < toRemove.Count; ++index)
                {
                    int jobId = toRemove[index];
                    Log.ReportWarning("[PrintJobWatcher.RemoveOldPrintJobs] Removing old job ID {0} for printer '{1}'.",
                        jobId, printerName);
                    jobStateList.Remove(jobId);
                }
            }
        }

        /// <summary>
        /// Signals the listener that a specified job has been deleted.
        /// </summary>
        /// <param name="printerName">
        /// The name of the queue in which the deleted job was found.
        /// </param>
        /// <param name="jobId">
        /// The ID of the deleted job.
        /// </param>
        private void SignalJobDeletion(string printerName, int jobId, PrintJobStatus jobStatus)
        {
            Log.ReportDebug(10, "[PrintJobWatcher.SignalJobDeletion] Recording the fact that job ID {0} for printer '{1}' has been deleted.",
                jobId, printerName);

            Dictionary<int, JobState> jobStateList = GetQueueJobStateList(printerName, false);
            lock (jobStateList)
            {
                bool created;
                JobState jobState = GetJobStateCreateIfNotFound(jobStateList, jobId, jobStatus, out created);
                jobState.Deleted = true;
                Log.ReportDebug(10, "[PrintJobWatcher.SignalJobDeletion] Job ID {0} for printer '{1}' was deleted manually.",
                    jobId, printerName);
            }
        }

        /// <summary>
        /// Validates that a queue can be monitored for print jobs.
        /// </summary>
        /// <param name="queueName">
        /// The queue name to be validated.
        /// </param>
        private static void ValidateWatchedQueue(string queueName)
        {
            if (!PrinterInformation.IsValidPrinter(queueName))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                    Resources.SR.ErrorInvalidPrinter, queueName));
            }
            PrinterInformation printerInfo = PrinterInformation.GetPrinterInformation(queueName);
            // Jobs that have finished printing are read later from the queue, which works only
            // when the queue keeps printed jobs.
            if (PrinterAttributes.KeepPrintedJobs != (printerInfo.Attributes & PrinterAttributes.KeepPrintedJobs))
            {
                throw new PSException(string.Format(CultureInfo.CurrentCulture,
                    Resources.SR.ErrorKeepPrintedJobsNotSet, queueName));
            }
        }

        //  public properties

        /// <summary>
        /// Gets or sets the maximum number of failures for a given print
        /// job.
        /// </summary>
        public int MaxPrintJobProcessingFailures
        {
            get { return maxPrintJobProcessingFailures; }
            set { maxPrintJobProcessingFailures = value; }
        }

        /// <summary>
        /// Gets or sets the number of times the same job status must
        /// be detected before an attempt is made to determine if a job
        /// is deleted or stalled.
        /// </summary>
        public int StalledJobCheckInterval
        {
            get { return stalledJobCheckInterval; }
            set { stalledJobCheckInterval = value; }
        }

        /// <summary>
        /// Gets a list of Print Job Status values that should be considered
        /// to be stalled jobs.
        /// </summary>
        public IDictionary<string, PrintJobStatus> StalledJobPurgeStates
        {
            get { return stalledJobPurgeStates; }
        }

        //  events

        /// <summary>
        /// Notifies listeners that a new print job has been detected.
        /// </summary>
        public event EventHandler<PrintJobEventArgs> NewPrintJob;

        //  classes

        /// <summary>
        /// Stores state of a print job.
        /// </summary>
        private class JobState
        {
            private int jobId;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="jobId">
            /// The ID of the job.
            /// </param>
            /// <param name="originalStatus">
            /// The current status of the job.
            /// </param>
            public JobState(int jobId, PrintJobStatus originalStatus)
            {
                this.jobId = jobId;
                LastStatus = originalStatus;
            }

            /// <summary>
            /// Gets or sets an indication of whether or not the job is
            /// marked deleted.
            /// </summary>
            public bool Deleted { get; set; }

            /// <summary>
            /// Gets or sets the number of times this job has been marked
            /// as failed.
            /// </summary>
            public int FailureCount { get; set; }

            /// <summary>
            /// Gets or sets the last known status of the job.
            /// </summary>
            public PrintJobStatus LastStatus { get; set; }

            /// <summary>
            /// Gets or sets a count of the number of times the job's
            /// status has been the next known status.
            /// </summary>
            public int LastStatusCount { get; set; }

            /// <summary>
            /// Gets or sets a count of the number of times an attempt
            /// has been made to remove the item from our list.
            /// </summary>
            public int RemoveJobGraceCount { get; set; }

            /// <summary>
            /// Checks if another object is equal to this object.
            /// </summary>
            /// <param name="obj">
            /// The object to check.
            /// </param>
            /// <returns>
            /// <c>true</c> if the objects are the same; <c>false</c> if not.
            /// </returns>
            public override bool Equals(object obj)
            {
                // Equality and hashing use only the job ID, so two states for the same job compare
                // equal whatever their counts.
                JobState other = obj as JobState;
                return (other != null && other.jobId == this.jobId);
            }

            /// <summary>
            /// Gets the hash code of this object.
            /// </summary>
            /// <returns>
            /// The hash code of the object.
            /// </returns>
            public override int GetHashCode()
            {
                return jobId.GetHashCode();
            }
        }
    }
}
