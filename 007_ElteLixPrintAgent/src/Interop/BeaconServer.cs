namespace ElteLix.PrintAgent.Interop
{
    using System;
    using ElteLix.PrintAgent.Communication;
    using ElteLix.PrintAgent.Contracts;
    using ElteLix.PrintAgent.HomeDeviceDetection;
    using ElteLix.PrintAgent.WebApiServices;
    using ElteLix.PrintAgent.Interop.Telemetry;
    using ElteLix.PrintAgent.Util;
    using Job = ElteLix.PrintAgent.Util.Job;

    /// <summary>
    ///     This class implements the clientless version of the beacon service contract. When the WCF service
    ///     host is instantiated, this is the server object that will be created to handle incoming API calls.
    /// </summary>
    class BeaconServer : IBeaconServer, IDisposable
    {
        /// <summary>
        /// Indicator flag specifying if browser has requested settings or not
        /// </summary>
        public static bool SettingsRequested { get; private set; } = false;

        /// <summary>
        /// Static object used for printer monitoring
        /// </summary>
        private static ElteLix.PrintAgent.HomeDeviceDetection.HomeDeviceDetection homeDeviceDetection;

        public BeaconServer()
        {
            // The field is static, so each new BeaconServer replaces the detector used by every
            // instance, and disposing any instance disposes the current one.
            homeDeviceDetection = new ElteLix.PrintAgent.HomeDeviceDetection.HomeDeviceDetection();
        }

        public void Ping()
        {

        }

        // This method only accepts printjobs over SOAP
        // For V2.1.2.0 (and later), SOAP printjobs will never be received under normal operations.
        // This method is retained for API consistency
        /// <summary>
        /// This WCF method takes a printjob and its logical printer, downloads the job data
        /// and wraps it when the job requires it.
        /// </summary>
        /// <param name="printJobXml">Serialized printjob object</param>
        /// <param name="logicalPrinterXml">Serialized logical printer object</param>
        public void PostRawJob(string printJobXml, string logicalPrinterXml)
        {
            RxJob job = XmlSerializationUtil.Instance.FromXmlWithoutCheckingDataType<RxJob>(printJobXml);
            LogicalPrinter logicalPrinter = XmlSerializationUtil.Instance.FromXmlWithoutCheckingDataType<LogicalPrinter>(logicalPrinterXml);
            AgentLog.Global.Info($"PostJob from Interop begin [{job.PrintJob.Id}]");

            // SecureDirect transactions must be detected as soon as possible.
            if (DetectAndApplySecureDirectTransaction(job)) return;

            // The downloaded bytes, and the wrapped bytes if any, stay in this method and are not
            // passed on.
            var byteArray = JobFileUtil.Download(job, logicalPrinter);

            if (job.RequiresCgwrap && CoreSettings.Instance.Mobile.CgwrapMobileCloudPrint)
            {
                var cgwrapBytes = CGWrapUtil.CreateCGWrapJobFile(byteArray, job, job.PrintJob.TargetDevice);

                // If wrapping returns null, the unwrapped download is kept.
                if (null != cgwrapBytes)
                    byteArray = cgwrapBytes;
            }

            AgentLog.Global.Info($"PostJob from Interop end [{job.PrintJob.Id}]");
        }

        /// <summary>
        /// Beacon PrintJob request is received as Xml and deserialized as RxJob instance.
        /// </summary>
        /// <param name="printJobXml">Xml encoded printjob</param>
        /// <param name="logicalPrinterXml">Xml encoded logical printer</param>
        public void PostJob(string printJobXml, string logicalPrinterXml)
        {
            RxJob job = XmlSerializationUtil.Instance.FromXmlWithoutCheckingDataType<RxJob>(printJobXml);

            AgentLog.Global.Info($"PostJob from Interop begin [{job.PrintJob.Id}]");

            // SecureDirect transactions must be detected as soon as possible.
            if (false == DetectAndApplySecureDirectTransaction(job))
            {
                // A job reaches normal processing only if secure pull printing is off or the
                // subscription returned no file name.
                ApplyJobTransaction(job);
            }

            AgentLog.Global.Info("PostJob from Interop end");
        }

        public string GetSettings(int settingsId)
        {
            // This will be universal.. this function disregards the current settings Id because in the context of the Clientless Print Agent,
            // Beacon only performs GetSettings
            AgentLog.Global.Info($"GetSettings from Interop begin");

            // settingsId is not used; the current settings are always returned.
            var settings = SettingsManager.Settings;

            AgentLog.Global.Info("GetSettings from Interop end");

            return XmlSerializationUtil.Instance.ToXml(settings);
        }

        public void PutSettings(PutSettingsRequest putSettingsRequest)
        {
            // Write it out to LocalSettings.json even though we lose formatting and comments.
            // LocalSettings.json is now used for the purpose of publishing participating AgentSettings back to the cloud
            SettingsManager.Instance.PutSettingsFromWebApp(putSettingsRequest.Settings);
        }

        // Reads the policies from policies.json and sends it to Windows printers page
        public string GetUserPolicyInformation(string requestXml)
        {
            var request = XmlSerializationUtil.Instance.FromXmlWithoutCheckingDataType<GetUserPolicyInformationRequest>(requestXml);
            var response = new UserPolicyService().GetUserInformation(request);

            // A null response is serialized as it is, without attaching components.
            if (response == null)
                return XmlSerializationUtil.Instance.ToXml(response);

            response.Components = LocalAgent.Components;
            return XmlSerializationUtil.Instance.ToXml(response);
        }

        public void ReportTelemetryEvent(string json)
        {
            TelemetryEvent telemetryEvent = AgentJsonUtil.FromJson<TelemetryEvent>(json);
            // The telemetry report runs through ExecuteAsync, so this call does not wait for it to
            // finish.
            LocalJobTelemetryReport.ExecuteAsync(() => WebApiService.ReportTelemetryEvent(telemetryEvent));
        }

        /// <summary>
        /// This function checks if should do SecureDirect procedure
        /// </summary>
        /// <returns>True if SecureDirect procedure was conducted, False otherwise</returns>
        private static bool DetectAndApplySecureDirectTransaction(Job job)
        {
            if (SettingsManager.Settings.Components.SecurePullPrint)
            {
                JobProcessorContext jobContext = JobProcessorContext.Instance;

                // Cache printjob for later
                ICollectedJob collectedJob = jobContext.FileQueue.EnqueueServerFile(job);

                // Create SecureDirectJob file
                var filename = WebApiSecureDirectUtil.Subscribe(job);

                if (filename.IsNullOrEmpty())
                {
                    AgentLog.Global.Info("SecureDirect Job was not tracked due to subscription error");
                    jobContext.Logger.LogWarning($"SecureDirect Job was not tracked due to subscription error", job, collectedJob.FilePath);
                    // On subscription failure the cached file is disposed and false is returned,
                    // so PostJob falls back to normal processing.
                    collectedJob.Dispose();
                    return false;
                }

                AgentLog.Global.Info($"Created physical file: {filename}");

                jobContext.Logger.Log($"SecureDirect: Tracking job till secure release. [{filename}]", job, collectedJob.FilePath);

                return true;
            }
            return false;
        }

        /// <summary>
        /// This function applies transaction for the passed job
        /// </summary>
        /// <param name="job"></param>
        private static void ApplyJobTransaction(Job job)
        {
            AgentLog.Global.Info("JobProcessing Hand Off - Beacon enqueue DirectPrintFile");

            // At this point the job and content files are in the temp directory and should be processed from there.
            job.PreProcess();
        }

        /// <summary>
        /// This function is unused for now
        /// </summary>
        /// <param name="job"></param>
        /// <param name="dontThrow"></param>
        private static void TelemetryReportSecureDirect(Job job, bool dontThrow = false)
        {
            LocalJobTelemetryReport.ExecuteSync(() =>
            {
                WebApiService.RegisterReleaseId(job);
            }, dontThrow);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                homeDeviceDetection?.Dispose();
            }
        }
    }
}
