/*
 * Tracks SNMP-polled printers and the jobs sent to them, and compares each device's hardware page
 * counter with the page count each job expects. MonitorPrinter maps a printer name to an IP and
 * registers a Device for it, and StartMonitoringJob arms the job stored under that printer name.
 * The singleton's background thread then polls every device and runs UpdateJobState on a task for
 * each device that has mapped jobs. ProcessJobState turns counter readings and status into per-job
 * page counts and, after enough idle polls, an end-of-job result, which the Get methods return by
 * job GUID. The devices, jobs and queueToDeviceIp dictionaries are shared between callers, the
 * poll thread and those tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ElteLix.AssetManagement.Snmp;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Logging;
using ElteLix.PrintAgent.Spooling;
using ElteLix.PrintAgent.Spooling.Windows;
using Threading = System.Threading;
using AssetCollectors = ElteLix.AssetManagement.Collectors;

namespace ElteLix.PrintAgent.DeviceMonitoring
{
    public sealed partial class DeviceMonitoringManager
    {
        /// <summary>
        /// Created on the first read of Instance; the public constructor does not set it.
        /// </summary>
        private static DeviceMonitoringManager _instance;
        /// <summary>
        /// When a device has no active job, this many consecutive failed queries clear its Printing
        /// flag.
        /// </summary>
        private const int MaxSnmpFailures = 3;

        private IDeviceMonitorConfiguration configuration;
        private Threading.Thread monitorThread;
        /// <summary>
        /// WaitOne is called with a timeout, so a Set wakes the poll loop early; otherwise each
        /// round waits SnmpQueryRate milliseconds.
        /// </summary>
        private Threading.AutoResetEvent monitorDevicesEvent = new Threading.AutoResetEvent(false);
        /// <summary>
        /// Guards adds to devices and the snapshots taken by Devices and GetDevicesPrinting.
        /// </summary>
        private object devicesLock = new object();
        /// <summary>
        /// Serialises the copy-and-swap updates of jobs in StartMonitoringJob and DeleteOldJobs.
        /// </summary>
        private object jobsLock = new object();
        /// <summary>
        /// Maps a printer name to a device IP. Jobs are keyed by the same printer name and devices
        /// by IP, so several printers can share one device, which HandlerCount counts.
        /// </summary>
        private Dictionary<string, string> queueToDeviceIp = new Dictionary<string, string>();
        private Dictionary<string, Device>  devices = new Dictionary<string, Device>();
        /// <summary>
        /// Holds one Job per printer name. Adding or removing entries replaces the whole dictionary
        /// rather than editing it, so a reader that captured the old one keeps enumerating an
        /// unchanged instance.
        /// </summary>
        private Dictionary<string, Job> jobs = new Dictionary<string, Job>();

        /// <summary>
        /// Uses the given configuration and starts no poll thread; MonitorDevices runs only if the
        /// caller invokes it.
        /// </summary>
        public DeviceMonitoringManager(IDeviceMonitorConfiguration config)
        {
            this.configuration = config;
        }

        /// <summary>
        /// Builds the configuration from settings and starts the background CheckDevices thread
        /// with UpdateJobState as its work item. An exception here is only logged, so Instance can
        /// still return an object that has no running thread.
        /// </summary>
        private DeviceMonitoringManager()
        {
            try
            {
                this.configuration = new DeviceMonitorConfiguration();

                Action<Device> deviceWorkItem = (d) => UpdateJobState(d);
                monitorThread = new Threading.Thread(() => MonitorDevices(deviceWorkItem));
                monitorThread.IsBackground = true;
                monitorThread.Name = "CheckDevices";
                monitorThread.Start();
            }
            catch(Exception e)
            {
                Logger.LogError(e, $"[{GetType().Name}] Constructor threw an exception");
            }
        }

        /// <summary>
        /// Creates the single instance on first access and returns that same instance afterwards.
        /// </summary>
        public static DeviceMonitoringManager Instance => _instance ?? (_instance = new DeviceMonitoringManager());

        /// <summary>
        /// Runs forever on the poll thread. Each round waits, snapshots Devices, queries each
        /// device and hands devices with mapped jobs to workItem on the thread pool. With a null
        /// workItem the rounds only wait.
        /// </summary>
        public void MonitorDevices(Action<Device> workItem)
        {
            while (true)
            {
                monitorDevicesEvent.WaitOne(configuration.SnmpQueryRate);
                if (workItem != null)
                {
                    foreach (var device in Devices)
                    {
                        string ip;

                        // Computed before the query. A job counts as active while its measured
                        // pages differ from its expected life count, for example 3 pages measured
                        // against 5 expected.
                        var activeJobForDevice = jobs.Any(j => { queueToDeviceIp.TryGetValue(j.Value.PrinterForDiagnostics, out ip); return queueToDeviceIp[j.Value.PrinterForDiagnostics] == device.IpAddress && j.Value.DevicePagesPrinted != j.Value.DeviceExpectedLifeCount; });

                        var tempdevice = device;
                        // True whenever a reading came back, including a zero counter; false only
                        // when the query raised an exception.
                        bool success = QuerySnmpDevice(tempdevice);

                        if (success)
                        {
                            // One work item is queued per device that has at least one job mapped
                            // to it.
                            if (jobs.Any(j => { queueToDeviceIp.TryGetValue(j.Value.PrinterForDiagnostics, out ip); return queueToDeviceIp[j.Value.PrinterForDiagnostics] == device.IpAddress; }))
                            {
                                Action worker = () => workItem(tempdevice);
                                // Started without awaiting, so one device's processing does not
                                // hold up the rest of the loop.
                                Threading.Tasks.Task.Run(worker);
                            }
                        }

                        // Housekeeping for devices with no active job: jobs that are both finished
                        // and timed out are dropped, and a device that failed three or more
                        // queries in a row stops counting as printing.
                        if (!activeJobForDevice && device != null)
                        {
                            DeleteOldJobs();
                            if (device.ConsecutiveSnmpFailures >= MaxSnmpFailures)
                            {
                                if (device.Printing) device.Printing = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes one reading to keep the device's baseline counter and failure count current; the
        /// job accounting is done separately in UpdateJobState.
        /// </summary>
        private bool QuerySnmpDevice(Device device)
        {
            try
            {

                Logger.LogDebug(
                    $"[{GetType().Name}] Attempting SNMP connection to {device.IpAddress}:{device.Port}");

                // SNMP errors inside GetLifeCount are logged there and return its initial
                // PrinterLifeCountStatus, so they never reach this catch or raise the failure
                // count.
                var lifeCount = GetLifeCount(device);
                var printerStatus = PrinterStatusCollector.GetStatus(lifeCount.PrinterStatus);
                var printerPagesPrinted = lifeCount.LifeCount;
                Logger.LogInfo($"[{GetType().Name}] {device.IpAddress}:{device.Port}, PrinterStatus: {printerStatus}, PrinterPagesPrinted: {printerPagesPrinted}");

                // A zero counter is treated as an unreliable reading: the baseline is kept
                // and the device is marked not printing, but the failure count is still cleared.
                if (printerPagesPrinted == 0)
                {
                    Logger.LogWarning($"[{GetType().Name}] SNMP Page Counter seems to be wrong , {printerPagesPrinted} {device.ConsecutiveSnmpFailures}");
                    device.ConsecutiveSnmpFailures = 0;
                    device.Printing = false;
                }
                else
                {
                    // The baseline is refreshed only while the printer is not printing. During a
                    // job only ProcessJobState advances PrinterPagesPrinted, so its deltas are
                    // measured from its own previous reading.
                    if (!PrinterStatusCollector.IsPrinterPrinting(printerStatus)) device.PrinterPagesPrinted = printerPagesPrinted;
                    device.ConsecutiveSnmpFailures = 0;
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.LogWarning($"[{GetType().Name}] SNMP connection to {device.IpAddress}:{device.Port} threw an exception: {e.Message}");
                // Counts toward MaxSnmpFailures; any successful query, even one with a zero
                // counter, resets the count.
                device.ConsecutiveSnmpFailures++;
               
            }
            return false;
        }

        /// <summary>
        /// Opens a new SnmpFetcher on each call with the device's address, port, version, community
        /// and millisecond timeout, and returns the counter and raw status together.
        /// </summary>
        private PrinterLifeCountStatus GetLifeCount(Device device)
        {
            PrinterLifeCountStatus lifeCount = new PrinterLifeCountStatus();
            try
            {
                var snmpFetcher = new SnmpFetcher(device.IpAddress, device.Port, device.SnmpVersion, device.Community, TimeSpan.FromMilliseconds(device.Timeout), 2);
                lifeCount = snmpFetcher.GetPrinterLifeCountAndStatus();
            }

            catch (Exception e)
            {
                // On any exception the freshly constructed PrinterLifeCountStatus is returned in
                // place of a reading.
                Logger.LogWarning($"[{GetType().Name}] GetLifeCount to {device.IpAddress}:{device.Port} threw an exception: {e.Message}");
            }
            return lifeCount;
        }

        /// <summary>
        /// Advances one device's job accounting from a counter reading and a status. While the
        /// device prints, it records per-poll deltas into each monitored job. Once the device has
        /// been idle for more than the configured number of polls, it measures pages from the base
        /// count and concludes each job not yet compared. Exceptions are logged, and the method
        /// always returns true.
        /// </summary>
        public bool ProcessJobState(Device device, int printerLifeCount, AssetCollectors.AssetDataEnums.PrinterStatus printerStatus)
        {
            try
            {
                if (device.PrinterStatus != printerStatus)
                {
                    device.PrinterStatus = printerStatus;
                }

                bool finishedPrintJob = false;
                int devicePagesPrinted;
                Dictionary<string, bool> updateResultsDictionary = new Dictionary<string, bool>();
                Logger.LogInfo($"ProcessJobState(): [{GetType().Name}] Processing Status (lifeCount/printerStatus || Job LifeCount before)- {printerLifeCount}/{printerStatus} || {device.PrinterPagesPrinted}");

                // Uses the same activity test as the poll loop: a job mapped to this device whose
                // measured pages differ from its expected count.
                var activeJobForDevice = jobs.Any(j => { string ip; queueToDeviceIp.TryGetValue(j.Value.PrinterForDiagnostics, out ip); return (queueToDeviceIp[j.Value.PrinterForDiagnostics] == device.IpAddress) && (j.Value.DevicePagesPrinted != j.Value.DeviceExpectedLifeCount); });
                Logger.LogInfo($"[{GetType().Name}] ({device.IpAddress:s}) Active Job For Device ({device.IpAddress:s}): ({activeJobForDevice:G})");

                // With no active job, an error-state reading becomes the new baseline, so the next
                // job's deltas start from it.
                if (!activeJobForDevice && printerStatus == AssetCollectors.AssetDataEnums.PrinterStatus.InErrorState)
                {
                    device.PrinterPagesPrinted = printerLifeCount;
                }

                // While printing, pages for the job are the counter minus the previous reading,
                // and the reading before the first printing poll of the job becomes the base.
                // Example: previous 1200, now 1205 gives 5.
                if (PrinterStatusCollector.IsPrinterPrinting(printerStatus) && activeJobForDevice && printerLifeCount != 0)
                {
                    devicePagesPrinted = printerLifeCount - device.PrinterPagesPrinted;
                    if (!device.Printing) device.PrinterBaseCount = device.PrinterPagesPrinted;
                    device.PrinterPagesPrinted = printerLifeCount;

                    Logger.LogInfo($"[{GetType().Name}] Printing -  (PrinterPagesPrinted:PrinterBaseCount = {device.PrinterPagesPrinted}:{device.PrinterBaseCount}) (DevicePagesPrinted = {devicePagesPrinted})");
                    foreach (var job in jobs.Where(j =>
                    {
                        string monitoringDeviceIp;
                        queueToDeviceIp.TryGetValue(j.Value.PrinterForDiagnostics, out monitoringDeviceIp);
                        return queueToDeviceIp[j.Value.PrinterForDiagnostics] == device.IpAddress && j.Value.MonitorDevice;
                    }).ToList())
                    {
                        if (job.Value.DeviceMonitorResult == DeviceMonitorResult.NoConclusion)
                        {
                            // Keeps the largest per-poll delta seen while no conclusion is set;
                            // for example, deltas of 5 then 3 leave 5.
                            job.Value.DevicePagesPrinted = (devicePagesPrinted > job.Value.DevicePagesPrinted) ? devicePagesPrinted : job.Value.DevicePagesPrinted;
                        }
                        Logger.LogInfo($"[{GetType().Name}] Printing {job.Key} -  (DevicePagesPrinted,DeviceJobPagesPrinted) = ({job.Value.DevicePagesPrinted}), ({job.Value.DeviceJobPagesPrinted})");
                        Logger.LogInfo($"[{GetType().Name}] Idle Against Job: {job.Value.LastKnownDeviceStatus:G}   ({job.Value.IdleAgainstJobCount:N}, {job.Value.ActualProgress:N})");
                    }
                    // Marks the device as printing so that later printing polls leave the base
                    // count where it is.
                    device.Printing = true;

                }
                else
                {
                    if (PrinterStatusCollector.IsPrinterNotPrinting(printerStatus))
                    {
                        if (PrinterStatusCollector.IsPrinterIdle(printerStatus))
                        {
                            // Counts idle polls. A job concludes only once this count exceeds
                            // ConsecutiveIdlesBeforeFinishedPrinting, for example on the fourth
                            // idle poll when the setting is 3.
                            device.IdleStateCount += 1;

                            Logger.LogInfo($"[{GetType().Name}] Idle -  {PrinterStatusCollector.GetFriendlyName(printerStatus)}, BaseCount: {device.PrinterBaseCount}, Received: { printerLifeCount - device.PrinterBaseCount }");

                            if (device.IdleStateCount > configuration.ConsecutiveIdlesBeforeFinishedPrinting && activeJobForDevice)
                            {
                                // Pages measured against the base set on the first printing poll.
                                // Example: base 1200, counter 1207 gives 7.
                                devicePagesPrinted = printerLifeCount - device.PrinterBaseCount;
                                bool anyJobsMonitored = jobs.Any(j => { string ip; queueToDeviceIp.TryGetValue(j.Value.PrinterForDiagnostics, out ip); return (queueToDeviceIp[j.Value.PrinterForDiagnostics] == device.IpAddress) && j.Value.MonitorDevice; });
                                foreach (var job in jobs.Where(j =>
                                {
                                    string ip;
                                    queueToDeviceIp.TryGetValue(j.Value.PrinterForDiagnostics, out ip);
                                    return queueToDeviceIp[j.Value.PrinterForDiagnostics] == device.IpAddress && j.Value.MonitorDevice;
                                }).ToList())
                                {
                                    // EndOfJobComparisonSet stops the same job from being
                                    // concluded again on later idle polls.
                                    if (!job.Value.EndOfJobComparisonSet)
                                    {
                                        finishedPrintJob = ProcessEndOfJobComparison(device, printerStatus, job, anyJobsMonitored, updateResultsDictionary);
                                    
                                        // Takes the larger of the base-count difference and the
                                        // per-poll figure; for example, 7 from the counters
                                        // against 9 already stored gives 9.
                                        devicePagesPrinted = (devicePagesPrinted > job.Value.DevicePagesPrinted) ? devicePagesPrinted : job.Value.DevicePagesPrinted;
                                        job.Value.DeviceJobPagesPrinted = devicePagesPrinted;

                                        Logger.LogInfo($"[{GetType().Name}] Finished Printing -  {PrinterStatusCollector.GetFriendlyName(printerStatus)}, BaseCount: {device.PrinterBaseCount}, Received: {printerLifeCount - device.PrinterBaseCount}");
                                        
                                        if (finishedPrintJob)
                                        {
                                            // Used only in the log line below; the stored result
                                            // text shows pages and expected count either way.
                                            bool lifeCountComparisonMatch = devicePagesPrinted == job.Value.DeviceExpectedLifeCount;

                                            Logger.LogInfo($"[{GetType().Name}] IdleStateCount: {device.IdleStateCount}, PauseLimit: {configuration.ConsecutiveIdlesBeforeFinishedPrinting}");

                                            Logger.LogInfo($"[{GetType().Name}] End Of Job {job.Key} Comparison - devicePagesPrinted   - {devicePagesPrinted}");
                                            Logger.LogInfo($"[{GetType().Name}] End Of Job {job.Key} Comparison - LastKnownDeviceStatus (Enum/String) - {job.Value.LastKnownDeviceStatus:G} -> {job.Value.LastKnownDeviceStatus.ToStringEntry().Description}");
                                            Logger.LogInfo($"[{GetType().Name}] End Of Job {job.Key} Comparison - JobStatus (Biggest Unit of Work/Progress) - {job.Value.JobStatus}");
                                            Logger.LogInfo($"[{GetType().Name}] End Of Job {job.Key} Comparison - ActualProgress                      - {job.Value.ActualProgress}");
                                            Logger.LogInfo($"[{GetType().Name}] End Of Job {job.Key} Comparison - EstimatedProgress                   - {job.Value.EstimatedProgress}");
                                            Logger.LogInfo($"[{GetType().Name}] End Of Job {job.Key} Comparison - DeviceMonitorResult                 - {job.Value.DeviceMonitorResult}");

                                            Logger.LogInfo($"[{GetType().Name}] End Of Job - lifeCountComparisonMatch/statusComparisonMatch - {lifeCountComparisonMatch}");

                                            // Uses the local clock with milliseconds when
                                            // Logger.Stopwatch is on, otherwise the device's
                                            // reported time without milliseconds; both use the
                                            // 12-hour hh pattern.
                                            job.Value.DeviceTimeEnd = Logger.Stopwatch ? DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff") : device.DeviceTime.DateTime.ToString("MM/dd/yyyy hh:mm:ss");

                                            job.Value.DeviceResult = $"Pages: {job.Value.DevicePagesPrinted} / Expected: {job.Value.DeviceExpectedLifeCount}";
                                            // Set before RemoveResults, so the job is not compared
                                            // again even when processedJobs comes back false.
                                            job.Value.EndOfJobComparisonSet = true;

                                            bool processedJobs;
                                            // processedJobs reports whether the results gathered
                                            // in updateResultsDictionary were handled; only then
                                            // is the job's monitoring stopped and the device
                                            // released from printing.
                                            RemoveResults(updateResultsDictionary, out processedJobs);

                                            if (processedJobs)
                                            {
                                                job.Value.MonitorDevice = false;
                                                job.Value.JobFinished = true;
                                                device.LastKnownDeviceFriendlyStatus = PrinterStatusCollector.GetFriendlyName(printerStatus);
                                                device.Printing = false;
                                                Logger.LogInfo($"[{GetType().Name}] Monitor - (DeviceMonitorResult) = {job.Value.DeviceMonitorResult}");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"[{GetType().Name}] ProcessJobState::Exception");
            }

            return true;
        }        

        /// <summary>
        /// True once more than the estimated monitor time plus one second has passed since
        /// JobStarted. For example, with 60 s estimated, 61.5 s elapsed returns true and exactly 61
        /// s returns false.
        /// </summary>
        private bool ExceededEstimatedPrintTime(Job job)
        {
            return DateTime.Now - job.JobStarted > job.EstimatedMonitorTime + new TimeSpan(0, 0, 0, 1);
        }

        /// <summary>
        /// Registers or updates the device IP for a printer name. A known printer moving to a new
        /// IP gets a Device at that IP with the old device's port, version, community and timeout.
        /// A new printer gets a Device built from configuration with SNMP version 1 and the first
        /// community. If a device already exists at the IP, it is reused and its HandlerCount is
        /// raised instead.
        /// </summary>
        public void MonitorPrinter(string printerName, string ipAddr)
        {
            try
            {
                if (Devices.Any(d => { string tempkey; return queueToDeviceIp.TryGetValue(printerName, out tempkey) && tempkey == d.IpAddress; }))
                {
                    var existing = devices.Values.Where(d => { string tempkey; return queueToDeviceIp.TryGetValue(printerName, out tempkey) && tempkey == d.IpAddress; }).FirstOrDefault();

                    if (existing.IpAddress != ipAddr)
                    {
                        // Built before the lookup, so it is discarded when a device already exists
                        // at the new IP; the old device stays in devices.
                        var updatedDevice = new Device(this, ipAddr, existing.Port, existing.SnmpVersion, existing.Community, TimeSpan.FromMilliseconds(existing.Timeout), Handle);

                        if (devices.ContainsKey(ipAddr))
                        {
                            devices[ipAddr].HandlerCount++;
                        }
                        else
                        {
                            lock (devicesLock) { devices.Add(ipAddr, updatedDevice); }
                        }
                        Logger.LogInfo($"[{GetType().Name}] Updating Printer: {printerName} to use new IP: {ipAddr}, Job: {jobs[printerName]}");

                        queueToDeviceIp[printerName] = ipAddr;
                    }
                }
                else
                {
                    if (devices.ContainsKey(ipAddr))
                    {
                        devices[ipAddr].HandlerCount++;
                    }
                    else
                    {
                        lock (devicesLock) { devices.Add(ipAddr, new Device(this, ipAddr, configuration.Port, Config.SnmpVersion.Version1, configuration.Commnities.FirstOrDefault(), TimeSpan.FromMilliseconds(configuration.RequestTimeout), Handle)); }
                    }
                    // Add throws when the name is already mapped to an IP that no device carries,
                    // and the catch below logs it.
                    queueToDeviceIp.Add(printerName, ipAddr);

                    if (!jobs.ContainsKey(printerName))
                    {
                        Logger.LogDebug($"[{GetType().Name}] Adding Printer: {printerName}, Queue name: {queueToDeviceIp[printerName]}");
                        // A placeholder job with monitoring off lets lookups by printer name
                        // succeed; StartMonitoringJob later reuses and re-arms it instead of
                        // adding a new one.
                        jobs.Add(printerName, new Job("test_Job", printerName, false, new Dictionary<int, string>(), null, TimeSpan.Zero, configuration));
                    }
                }

                // Dumps every mapping and job when diagnostics logging is on.
                if (Logger.Diagnostics)
                {
                    foreach(var kvp in queueToDeviceIp) Logger.LogDebug($"[{GetType().Name}] Mapping: {kvp.Key} -> {kvp.Value}");
                    foreach (var job in jobs) Logger.LogDebug($"[{GetType().Name}] Existing Job: {job.Key} ({job.Value.DocumentGuid})");
                }
            }
            catch(Exception e)
            {
                Logger.LogError(e, $"[{GetType().Name}] MonitorPrinter::Exception");
            }
        }

        /// <summary>
        /// Arms the job stored under printerName for jobGuid. It creates the job if absent, stops
        /// monitoring the same GUID on any other printer, resets the per-run fields and then prunes
        /// finished jobs.
        /// </summary>
        public void StartMonitoringJob(string printerName, string jobGuid)
        {
            try
            {
                Logger.LogInfo($"[{GetType().Name}] Start monitoring Printer: {printerName}:{jobGuid}");
                lock (jobsLock)
                {
                    if (!jobs.ContainsKey(printerName))
                    {
                        // Copies, adds and swaps under jobsLock, so threads enumerating the
                        // previous dictionary are not affected.
                        var updatedJobs = new Dictionary<string, Job>(jobs);
                        updatedJobs.Add(printerName, new Job(jobGuid, printerName, true, new Dictionary<int, string>(), null, TimeSpan.Zero, configuration));
                        jobs = updatedJobs;
                    }
                }

                foreach (var job in jobs)
                {
                    // When a GUID moves to another printer, monitoring stops at its old printer,
                    // so only the new mapping counts pages.
                    if (job.Value.DocumentGuid == jobGuid && job.Value.PrinterForDiagnostics != printerName)
                    {
                        Logger.LogInfo($"[{GetType().Name}] Cancel monitoring existing from Printer: {job.Value.PrinterForDiagnostics}:{jobGuid}");

                        job.Value.MonitorDevice = false;
                    }
                }

                // Resets per-run counters and flags on the reused job object.
                jobs[printerName].PageCounter = 0;
                jobs[printerName].DocumentGuid = jobGuid;

                jobs[printerName].JobStarted = DateTime.Now.ToString().ToDateTime();
                jobs[printerName].MonitorDevice = true;
                jobs[printerName].JobStatus = JobStatus.NotYetDetermined;
                jobs[printerName].JobEvaluated = false;
                jobs[printerName].ProcessAutomaticallyCanceledFromTimeout = false;
                jobs[printerName].CanceledFromTimeoutFriendlyDescription = "";
                jobs[printerName].IdleAgainstJobCount = 0;
                jobs[printerName].LastLifeCount = 0;

                Logger.LogInfo($"[{GetType().Name}] MonitorPrinter(): PageCounter: {jobs[printerName].PageCounter}, Guid: {jobs[printerName].DocumentGuid}");

                DeleteOldJobs();
            }
            catch(Exception e)
            {
                Logger.LogError(e, $"[{GetType().Name}] register::Exception");
            }
        }

        /// <summary>
        /// Stores count minus one on the first job with this GUID, so 10 becomes 9. An unknown GUID
        /// is ignored because FirstOrDefault then returns a pair with a null Value.
        /// </summary>
        public void AssignPageCounterCount(string jobGuid, int count)
        {
            var job = jobs.FirstOrDefault(j => j.Value.DocumentGuid == jobGuid);
            if (job.Value == null) return;
            job.Value.PageCounter = count - 1;
        }

        public bool IsMonitoringEnabled()
        {
            return configuration.Enabled;
        }

        public bool IsActiveMode()
        {
            return configuration.ActiveMode;
        }

        public bool IsMonitoringJob(string jobGuid)
        {
            return jobs.Any(j => j.Value.DocumentGuid == jobGuid);
        }

        /// <summary>
        /// True when monitoring is still on or the GUID is unknown; false only for a known job
        /// whose monitoring has stopped.
        /// </summary>
        public bool WaitingOnMonitor(string jobGuid)
        {
            var job = jobs.FirstOrDefault(j => j.Value.DocumentGuid == jobGuid);
            return job.Value?.MonitorDevice != false;
        }

        /// <summary>
        /// For an unknown GUID this returns NoConclusion; likewise GetMonitorCount returns 0 and
        /// GetMonitorResult an empty string.
        /// </summary>
        public DeviceMonitorResult GetDeviceMonitorResult(string jobGuid)
        {
            var job = jobs.FirstOrDefault(j => j.Value.DocumentGuid == jobGuid);
            return job.Value?.DeviceMonitorResult ?? DeviceMonitorResult.NoConclusion;
        }

        public int GetMonitorCount(string jobGuid)
        {
            var job = jobs.FirstOrDefault(j => j.Value.DocumentGuid == jobGuid);
            return job.Value?.DevicePagesPrinted ?? 0;
        }

        public string GetMonitorResult(string jobGuid)
        {
            var job = jobs.FirstOrDefault(j => j.Value.DocumentGuid == jobGuid);
            return job.Value?.DeviceResult ?? string.Empty;
        }

        /// <summary>
        /// Returns a snapshot of the printing devices, taken under devicesLock.
        /// </summary>
        private List<Device> GetDevicesPrinting()
        {
            lock (devicesLock)
            {
                return devices.Values.Where(d => d.Printing).ToList();
            }
        }

        /// <summary>
        /// Removes jobs that are both finished and timed out by filtering a copy and swapping it in
        /// under jobsLock. The loop runs over a separate list, so removing entries from the copy is
        /// allowed.
        /// </summary>
        private void DeleteOldJobs()
        {
            lock (jobsLock)
            {
                var tempClonedJobs = new Dictionary<string, Job>(jobs);
                tempClonedJobs.ToList().ForEach(job =>
                {
                    Logger.LogInfo($"[{GetType().Name}] Device == (JobFinished, JobTimedOut) - ({job.Value.JobFinished}:{job.Value.JobTimedOut})");
                    if (job.Value.JobFinished && job.Value.JobTimedOut)
                    {
                        Logger.LogDebug($"[{GetType().Name}] Job Finished & Timed Out, Looking For Job To Remove...");
                        Logger.LogDebug($"[{GetType().Name}] Job {job.Value.DocumentGuid} ({job.Value.JobFinished:G}) ({job.Value.JobTimedOut},{job.Value.JobTimedOut:G})");
                        tempClonedJobs.Remove(job.Key);
                    }
                });
                jobs = tempClonedJobs;
            }
        }

        public void ClearResult(string jobGuid)
        {
            var job = jobs.FirstOrDefault(j => j.Value.DocumentGuid == jobGuid);
            if (job.Value == null) return;
            job.Value.DeviceMonitorResult = DeviceMonitorResult.NoConclusion;
        }

        /// <summary>
        /// Forwards the monitored contents to ContentMapper under the job GUID; failures are
        /// logged, not thrown.
        /// </summary>
        internal static void UpdateJobContent(Contents contents, string jobGuid)
        {
            try
            {
                ContentMapper.Instance.ReportMonitoredPageCounts(jobGuid, contents);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"[{nameof(DeviceMonitoringManager)}] {nameof(UpdateJobContent)}::Exception");
            }
        }

        public bool IncludeDeviceMonitoringDiagnostics()
        {
            return configuration.Enabled;
        }

        /// <summary>
        /// Returns a copy taken under devicesLock, so the poll loop can enumerate it while
        /// MonitorPrinter adds devices.
        /// </summary>
        public List<Device> Devices
        {
            get
            {
                lock (devicesLock)
                {
                    return devices.Values.ToList();
                }
            }
        }

        /// <summary>
        /// A copy of the job values, taken without jobsLock.
        /// </summary>
        public List<Job> Jobs => jobs.Values.ToList();

        /// <summary>
        /// The poll loop's work item: it takes a second, fresh reading instead of reusing
        /// QuerySnmpDevice's and passes the counter and mapped status to ProcessJobState.
        /// </summary>
        private void UpdateJobState(Device d)
        {
            var lifeCount = GetLifeCount(d);
            ProcessJobState(d, lifeCount.LifeCount, PrinterStatusCollector.GetStatus(lifeCount.PrinterStatus));
        }
    }
}
