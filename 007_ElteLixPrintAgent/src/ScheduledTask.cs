namespace ElteLix.PrintAgent
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using ElteLix.Electron.Transfer;
    using ElteLix.PrintAgent.Contracts;
    using ElteLix.PrintAgent.Interop;
    using ElteLix.PrintAgent.Logging;
    using ElteLix.Library;
    using IParam = System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>>;
    using DateTimeOffset = System.DateTimeOffset;

    /// <summary>
    /// A one-shot timer that reschedules itself after each run. Failed runs retry with linearly
    /// growing delays, and runs that do no work lengthen the period by a factor of 1.15 per level.
    /// </summary>
    public class ScheduledTask: IDisposable
    {
        Random rand = new Random();
        string taskName;
        ParameterizedThreadStart threadStart;
        TimeSpan timeToWait;
        TimeSpan runStartTime;
        TimeSpan runEndTime;
        TimeSpan period;
        TimeSpan retryPeriod;
        int retryCount;
        int maxRetryCount;
        Timer timer;
        int exponentialBackoff;

        #region Public Members

        public ScheduledTask(
            string taskName,
            ParameterizedThreadStart threadStart)
        {
            this.taskName = taskName;
            this.threadStart = threadStart;

            // set defaults
            this.runStartTime = new TimeSpan();
            // Equal start and end times make Schedule do nothing, so this constructor's task never
            // runs until the times are changed.
            this.runEndTime = new TimeSpan(0);
            this.period = new TimeSpan(24, 0, 0);
            this.retryPeriod = TimeSpan.FromMinutes(1);
            this.maxRetryCount = 3;
        }

        public ScheduledTask(
            string taskName,
            ParameterizedThreadStart threadStart,
            TimeSpan runStartTime,
            TimeSpan runEndTime,
            TimeSpan period)
        {
            this.taskName = taskName;
            this.threadStart = threadStart;
            this.runStartTime = runStartTime;
            this.runEndTime = runEndTime;
            this.period = period;

            // set defaults
            this.retryPeriod = TimeSpan.FromMinutes(1);
            this.maxRetryCount = 3;

            if (taskName == null)
            {
                throw new ArgumentNullException(nameof(taskName));
            }
        }

        public string TaskName => this.taskName;

        public string RegistryKeyName => AgentRegistry.PrintAgentRegistryKey + "\\" + this.taskName;

        public TimeSpan TimeToWait => this.timeToWait;

        public TimeSpan RunStartTime
        {
            get => this.runStartTime;
            set => this.runStartTime = value;
        }

        public TimeSpan RunEndTime
        {
            get => this.runEndTime;
            set => this.runEndTime = value;
        }

        public TimeSpan Period
        {
            get => this.period;
            set => this.period = value;
        }

        public int MaxRetryCount
        {
            get => this.maxRetryCount;
            set => this.maxRetryCount = value;
        }

        public TimeSpan RetryPeriod
        {
            get => retryPeriod;
            set => retryPeriod = value;
        }

        public bool Scheduled => this.timer != null;

        /// <summary>
        /// Reads the persisted schedule settings of this task from the registry.
        /// </summary>
        public void ReadFromRegistry()
        {
            // Values are stored in seconds and cast directly, so they must be DWORD values.
            object value = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, TaskName, "RunStartTime", 0);
            RunStartTime = TimeSpan.FromSeconds((int)value);
            value = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, TaskName, "RunEndTime", 0);
            RunEndTime = TimeSpan.FromSeconds((int)value);
            value = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, TaskName, "Period", 24 * 60 * 60);
            Period = TimeSpan.FromSeconds((int)value);
            value = RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, TaskName, "RetryPeriod", 60);
            RetryPeriod = TimeSpan.FromSeconds((int)value);
        }

        /// <summary>
        /// Persists the schedule settings of this task to the registry.
        /// </summary>
        public void SaveToRegistry()
        {
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, taskName, "RunStartTime", (int)runStartTime.TotalSeconds);
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, taskName, "RunEndTime", (int)runEndTime.TotalSeconds);
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, taskName, "Period", (int)period.TotalSeconds);
            RegistryOperations.WriteRegistryKey(AgentRegistry.PrintAgentRegistryKey, taskName, "RetryPeriod", (int)retryPeriod.TotalSeconds);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Unschedule();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            threadStart = null;
        }
        
        public void Schedule(DateTime? setOffTime = null, double? random = null)
        {
            // Rescheduling always disposes the previous timer first, so at most one timer is
            // pending.
            if (timer != null)
            {
                Unschedule();
            }
            // Equal start and end times disable scheduling.
            if (RunStartTime != RunEndTime)
            {
                timeToWait = (setOffTime ?? DateTime.Now) - DateTime.Now;
                if (timeToWait.TotalMilliseconds < 0)
                {
                    timeToWait = new TimeSpan(0);
                }

                // Jitter of up to one day is added only when the period in days exceeds random.
                // Example: random 1.5 with a 24 hour period adds nothing; with a 48 hour period it
                // adds up to 24 hours.
                if (random != null && period.TotalDays > random)
                {
                    timeToWait += TimeSpan.FromDays(this.rand.NextDouble());
                }
                // Infinite period makes the timer fire once; OnRun schedules the next run.
                timer = new Timer(OnRun, null, timeToWait, Timeout.InfiniteTimeSpan);
                Logger.Debug("Scheduling {0} to run in {1}", this.taskName, timeToWait.TotalMinutes.ToString());
            }
        }

        public void Unschedule()
        {
            var storedTimer = timer;
            timer = null;
            if (storedTimer != null)
            {
                Logger.Debug("Unscheduling {0}", this.taskName);
                storedTimer.Dispose();
            }
        }

        /// <summary>
        /// Can change the delay between retries to progress with expotential back off.
        /// </summary>
        public void ExponentialBackoff(bool enabled)
        {
            if (enabled)
            {
                if (retryCount == 0)
                {
                    //increase size of delay up to about a 48 hours
                    exponentialBackoff = exponentialBackoff <= 20 ? exponentialBackoff + 1 : 20;
                }
            }
            else
            {
                exponentialBackoff = 0;
            }
        }

        public void ForceRunNow()
        {
            // Does nothing when the task is not scheduled.
            timer?.Change(0, Timeout.Infinite);//run now but only once
        }

        #endregion

        #region Private Members
        void OnRun(object state)
        {
            // Unscheduled before running, so a long run cannot overlap with the next timer firing.
            Unschedule();
            var startTime = DateTime.Now;
            var wi = new WorkerSharedData();
            // Exceptions from the worker are logged and the run counts as failed.
            try
            {
                this.threadStart(wi);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Task {0} threw an exception", taskName);
                wi.Success = false;
            }
            
            var endTime = DateTime.Now;

            // all tasks should return the amount of work that was done: e.g. resends
            // is a job resend counted as work (might encourage issues) should service start be 
            // work etc.

            if (wi.Success || this.retryCount >= this.maxRetryCount)
            {
                var tick = Interlocked.Increment(ref stats.HeartbeatTick);
                if (taskName == TaskNames.HealthReporting)
                {   //Just for debug wanting one heartbeat to map to one server heartbeat event since if we dont post its hard to determine service is running.
                    Logger.Log($"Work done by task {taskName}. Heartbeat Stats tick:{tick} [Attempted: {stats.GetHeartbeatTick}, Failed: {stats.GetHeartbeatFailed}].");
                    stats.LogIfServerTrafficConnectivityIssue();
                }

                this.retryCount = 0;
                var timeToNextRun = this.period;

                // Always true, since the field is never negative, so backoff applies to every
                // periodic run.
                if (exponentialBackoff >= 0)
                {
                    //Check if jobfunc has had no work done and if so increase exp backoff by one up to max factor of 20 (two days)
                    if(wi.WorkDone == 0 && exponentialBackoff < 20)
                    {
                        exponentialBackoff += 1;
                    }//conversely if work is done reset the exp backoff and start again
                    else if(wi.WorkDone > 0 && exponentialBackoff > 0)
                    {
                        exponentialBackoff = 0;
                    }
                    // Example: level 2 with a 24 hour period gives 1.3225 × 24 = about 31.7 hours.
                    timeToNextRun = new TimeSpan(TimeSpan.TicksPerSecond * (long)(Math.Pow(1.15,exponentialBackoff) * period.TotalSeconds));
                }

                // Next run is measured from the start of this run, plus jitter when the period
                // exceeds 1.5 days.
                Schedule(startTime + timeToNextRun, 1.5);
            }
            else
            {
                ScheduleRetry();
            }
            TimeSpan timeTaken = endTime - startTime;
            Logger.Log($"{taskName} finished, took {timeTaken.TotalMilliseconds:0.00}ms - with work done {wi.WorkDone}");
        }

        void ScheduleRetry()
        {
            ++this.retryCount;
            // Linear retry delay: the first retry waits 1 minute, the second 2 and the third 3,
            // with the default one minute retry period.
            var timeToNextRun = new TimeSpan(this.retryPeriod.Ticks * this.retryCount);

            this.Schedule(DateTime.Now + timeToNextRun);
        }
        #endregion
    }

    public class WorkerSharedData
    {
        public WorkerSharedData() { }
        
        /// <summary>
        /// When a job has been done the subtask should increment the int passed in contructor.
        /// If teh subtasks does not set Success manually the work done is used to determine a success.
        /// </summary>
        public int WorkDone = 0;
        /// <summary>
        /// Setting Success overwrites WorkDone with 1 or 0, so it must be set before work is
        /// counted.
        /// </summary>
        public bool Success { get => WorkDone > 0; set => WorkDone = value ? 1 : 0; }
    }
}
