namespace ElteLix.PrintAgent
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using ElteLix.PrintAgent.Contracts;
    using ElteLix.PrintAgent.Interop;
    using ElteLix.PrintAgent.Logging;
    using ElteLix.Library;
    using PrintAgent;
    using PrintAgent.PolicyService;
    using KeyValueBag = System.Collections.Generic.IDictionary<string, string>;
    using System.Linq;

    /// <summary>
    /// A controller that allows client applications to invoke all of the Print Agent functionalities programmatically.
    /// This class provides all of the Print Agent functionalities available to an external client such as the Print Agent,
    /// Standalone Application or DLLs. This controller allows client applications to invoke all of the Print Agent functionalities
    /// programmatically rather than using a graphical interface.
    /// </summary>
    public static partial class PrintAgentController
    {
        /// <summary>
        /// Background worker thread for heart-beat.
        /// </summary>
        private static ScheduledTask healthReportingTask;
        private static ScheduledTask agentUpdateTask;
        private static ScheduledTask offlinePostingTask;
        private static ScheduledTask automaticFileUploadTask;

        /// <summary>
        /// Indicates the last time when interop clients are notified about device status change.
        /// This is used to avoid unnecessarily frequent notification of interop clients.
        /// </summary>
        private static DateTime lastNotifyInteropClients;

        /// <summary>
        /// Indicates whether the Initialize() function has been called to initialize the
        /// PrintAgent. See also PrintAgentController::Initialize().
        /// </summary>
        private static int Initialized = 0;

        private static ServiceLifetimeEvents lifetimeEvents = new ServiceLifetimeEvents();

        /// <summary>
        /// Gets the service lifetime events.
        /// </summary>
        /// <value>
        /// The lifetime events.
        /// </value>
        public static ServiceLifetimeEvents LifetimeEvents
        {
            get => lifetimeEvents;
        }

        /// <summary>
        /// Initializes and sets up a PrintAgent controller. This loads all the configuration settings from the configuration file,
        /// the current operating location (use secure default etc.) and local job instances.
        /// The <i>settings</i> argument is a name/value pair with the following keys
        /// supported:
        /// <list type="bullet">
        /// <item>
        /// <term>ServerUrl</term>
        /// <description>The Key to specify the server URL in the <i>settings</i> argument.</description>
        /// </item>
        /// <item>
        /// <term>RunningAs</term>
        /// <description>The Key to specify the operating mode in the <i>settings</i> argument. e.g. "Workstation", "PrintServer", "ThinClient".</description>
        /// </item>
        /// </list>
        /// </summary>
        /// <param name="settings">The Dictionary object that specifies the starting parameters.</param>
        /// <returns>Returns true if the initialization succeeds; or false otherwise.</returns>
        /// <remarks>This function Increments a COUNTER each time it's invoked. This function should be called once and by
        /// one caller only.<br />
        /// Increases the initialization counter for PrintAgentController; this counter is useful when developers
        /// need to tell how many users of PA are initializing this controller.</remarks>
        public static bool Initialize(KeyValueBag settings)
        {
            // static FeatureFlags that use default needs to be reloaded at this point.
            FeatureFlags.ReloadFeatureFlags();

            // HasClosure is captured before initialisation, because the later SaveAll and
            // initialisation can change it.
            var hasClosure = LocalConfig.Instance.HasClosure;

            // The counter increments on every call, including the early return below, so it counts
            // callers rather than successful initialisations.
            Logger.LogInfo("Number of clients : " + Interlocked.Increment(ref PrintAgentController.Initialized));

            CultureInformation.LoadFromCache();

            // Repeat calls return here, so everything below runs at most once per LocalConfig
            // lifetime.
            if (LocalConfig.Instance.Initialized)
            {
                return true;
            }
            LocalConfig.Instance.Initialise();

            // After InitialiseTracing(), redirect IpUpdator's log to Print Agent's log file instead of the host process's log file, in
            // the case that Utilities.InitializeLogging(args) has been called in application.OnStartup(), such as in PrintAgentGui.exe
            Logger.Debug("Previous IpUpdatorLog = " + IpUpdator.SetParent(Logger.Instance));

            try
            {
                ProxyDiscovery.ReadSystemProxySettings();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
            }

            try
            {
                // Any value above zero counts as print-server mode here; PortCorrectionTool
                // requires exactly 1.
                var isPrintServer = (int) RegistryOperations.ReadRegistryValue(AgentRegistry.PrintAgentRegistryKey, RegValue.PrintServer, 0) > 0;
                if (!isPrintServer)
                {   // Only run on fendenor devices
                    EventAuditing.Instance.StartEventProcessing();
                }
                else
                {
                    Logger.Log("Start Agent in print server mode");
                    PortCorrectionTool.Start();
                }

                // Settings refresh starts only when the key load does not throw; on failure both
                // are skipped and only a warning is logged.
                var token = SymmetricKeyService.LoadKeys();
                Logger.Log("Symmetric key loaded from Cache: {0}", token != null);
                SettingsManager.Instance.StartSettingsRefresh();
            }
            catch (Exception e)
            {
                Logger.Warning("Symmetric Keys could not be loaded from cache" + e);
            }

            IssueCapturing.Capture();   // Trigger issue detection
            MachineStateMonitoring.Instance.Start();

            // The VDI workarounds apply only when the settings bag is a VdiKeyValueLogger
            // instance.
            var settingsBag = settings as VdiKeyValueLogger;
            if (settingsBag != null)
            {
                settingsBag.ResetTableName("XaAdvancedOptions");

                //re-setup VDI internal tables
                Logger.Log("workaround of ElectronTransfer: setup VDI internal tables");
                PrintAgent.Utilities.SetupVdiWorkaroundOnTargetDevice();

                //set "IS_VDI_APP" to TRUE which was FALSE when its done using setup.exe
                Logger.Log("workaround of ElectronTransfer: force TRUE in Registry key IS_VDI_APP");
                PrintAgent.Utilities.ForceVdiRegistyKeyOnTarget();
            }

            SetSuppressRestart();

            // Must follow the proxy discovery and settings refresh above, and precede the password
            // notification, which relies on the decrypted password it loads.
            InitializeSettings(settings);

            // After initialize settings, password is decrypted in memory.
            if (LocalConfig.Instance.IsVdiPrintTrackerSupported)
            {
                Logger.Log("Start notifying the password for Vdi Printer Tracking Tool.");
                LocalConfig.Instance.NotifyProxyServerPassword();
            }

            // start heartbeat service
            MachineId.Initialize();
            DeviceComplianceProcessor.Initialize();
            RemediationTaskCheckProcessor.Initialize();
            // These call Schedule on the task fields, which must already be constructed; they
            // throw if they are still null.
            StartHealthReportingTask();
            StartAgentUpdateTask();
            StartAutomaticFileUploadTask();
            StartOfflinePostingTask();

            // check if this is a 2nd run after upgrade.
            if (hasClosure && !LocalConfigImpl.IsImageLayeringEnabled && LocalConfig.Instance.IsSecureWindowsStation)
            {
                SetConfigVersion();
            }

            return true;
        }

        private static void LoadMachineIdToSecureKeyFile()
        {
        }

        /// <summary>
        /// Registers the protocol handler.
        /// </summary>
        public static void Start()
        {
            RegisterProtocolHandlerNoThrow();
        }

        /// <summary>
        /// Stops the background thread for heart-beat.
        /// </summary>
        public static void Stop()
        {
            // Throws if Initialize has not scheduled these tasks, or if Stop is called twice,
            // because the fields are nulled with no check.
            healthReportingTask.Dispose();
            healthReportingTask = null;
            agentUpdateTask.Dispose();
            agentUpdateTask = null;
            offlinePostingTask.Dispose();
            offlinePostingTask = null;
            automaticFileUploadTask.Dispose();
            automaticFileUploadTask = null;
            Api.Dispose();
            // Throws if the policy host factory was never initialised.
            PolicyServiceHostFactory.Instance.Dispose();
        }

        private static void RegisterProtocolHandlerNoThrow()
        {
            try
            {
                RegisterProtocolHandler();
            }
            catch (Exception e)
            {
                Logger.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Exceptions are caught here as well as in the NoThrow wrapper, so the outer catch sees
        /// only logging failures.
        /// </summary>
        private static void RegisterProtocolHandler()
        {
            try
            {
                var status = ProtocolHandlerHelper.Register(
                    ProtocolHandlerHelper.YazamProtocolName,
                    GetPrintAgentPath(),
                    PrintAgentGuiConstants.FileName);
                Logger.Debug("Register Protocol Handler Result: " + status);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        private static void OnSettingsChanged(
            object sender,
            EventArgs e)
        {
        }

        private static void NotifyInteropClients(object state)
        {
            var now = DateTime.Now;
            // Notifications are throttled to one every 30 minutes; failures are swallowed and the
            // timestamp is still advanced.
            if (now.AddMinutes(-30) > lastNotifyInteropClients)
            {
                lastNotifyInteropClients = now;
                try
                {
                    Interop.Notifications.DeviceStatusChanged(now);
                }
                catch
                {
                }
            }
        }

        private static void InitializeSettings(KeyValueBag settings)
        {
            // load stored settings based on chosen port
            if (settings != null)
            {
                if (settings.ContainsKey(IniParameters.PrintAgentPath))
                {
                    // Lowercased so that later path comparisons do not depend on case.
                    LocalConfig.Instance.PrintAgentPath = settings[IniParameters.PrintAgentPath].ToLower();
                }
                if (settings.ContainsKey(IniParameters.SettingFileParameter))
                {
                    // Refresh happens only when the override file name changes, compared
                    // case-insensitively; an unchanged name does not trigger a reload.
                    if (LocalConfig.Instance.SettingFileParameter == null || !LocalConfig.Instance.SettingFileParameter.Equals(settings[IniParameters.SettingFileParameter], StringComparison.InvariantCultureIgnoreCase))
                    {
                        // override file has changed, lets indicate to Local Config its done and load overrides again.
                        LocalConfig.Instance.SettingFileParameter = settings[IniParameters.SettingFileParameter];
                        SettingsManager.Instance.RefreshSettingsNow();
                    }
                }
                if (settings.ContainsKey(IniParameters.ServerUrl))
                {
                    LocalConfig.Instance.ServerUrl = (settings[IniParameters.ServerUrl]);
                }
                if (settings.ContainsKey(IniParameters.RunningAs))
                {
                    // Enum.Parse is case-sensitive and throws on an unknown mode name, which
                    // aborts Initialize.
                    LocalConfig.Instance.RunningAs = ((PrintAgent.Contracts.RunningAs)
                                Enum.Parse(typeof(PrintAgent.Contracts.RunningAs),
                                settings[IniParameters.RunningAs]));
                }
                if (settings.ContainsKey(IniParameters.AskForPrompts))
                    LocalConfig.Instance.AskForPrompts = bool.Parse(settings[IniParameters.AskForPrompts]);
                if (settings.ContainsKey(IniParameters.Language))
                    LocalConfig.Instance.Language = settings[IniParameters.Language];
                if (settings.ContainsKey(IniParameters.ReportingLocation))
                    LocalConfig.Instance.ReportingLocation = settings[IniParameters.ReportingLocation];
                if (settings.ContainsKey(IniParameters.FendeNorerName))
                    LocalConfig.Instance.FendeNorerName = settings[IniParameters.FendeNorerName];
                if (settings.ContainsKey(IniParameters.SeamlessSslMode))
                    LocalConfig.Instance.SeamlessSslMode = bool.Parse(settings[IniParameters.SeamlessSslMode]);
                // Apisettings, read below, overrides DisablePublicApis when both are present, with
                // 1 meaning enabled.
                if (settings.ContainsKey(IniParameters.DisablePublicApis))
                    LocalConfig.Instance.DisablePublicApis = bool.Parse(settings[IniParameters.DisablePublicApis]);
                if (settings.ContainsKey(IniParameters.ReportingLocationNetworkLevel))
                    LocalConfig.Instance.NetworkLevel = int.Parse(settings[IniParameters.ReportingLocationNetworkLevel]);
                if (settings.ContainsKey(IniParameters.ReportingLocationNetworkName))
                    LocalConfig.Instance.NetworkName = settings[IniParameters.ReportingLocationNetworkName];
                if (settings.ContainsKey(IniParameters.ProxySetting))
                    LocalConfig.Instance.ProxyOption = (ProxyOptionEnum)int.Parse(settings[IniParameters.ProxySetting]);
                // Address, port and credentials are taken only with custom proxy settings, using
                // the option as it stands after the ProxySetting key above.
                if (LocalConfig.Instance.ProxyOption == ProxyOptionEnum.UseCustomSettings)
                {
                    if (settings.ContainsKey(IniParameters.ProxyAddress))
                        LocalConfig.Instance.ProxyAddress = settings[IniParameters.ProxyAddress];
                    if (settings.ContainsKey(IniParameters.ProxyPort))
                        LocalConfig.Instance.ProxyPort = int.Parse(settings[IniParameters.ProxyPort]);
                    if (settings.ContainsKey(IniParameters.ProxyUsername))
                        LocalConfig.Instance.ProxyUsername = settings[IniParameters.ProxyUsername];
                    if (settings.ContainsKey(IniParameters.ProxyPassword))
                    {
                        LocalConfig.Instance.ProxyPassword = settings[IniParameters.ProxyPassword];
                    }
                }
                if (settings.ContainsKey(IniParameters.Apisettings))
                    LocalConfig.Instance.DisablePublicApis = !(int.Parse(settings[IniParameters.Apisettings]) == 1);
                if (settings.ContainsKey(IniParameters.IppSecureQueueOptions))
                {
                    LocalConfig.Instance.ippSecureQueueOption = (IppSecureQueueOption)int.Parse(settings[IniParameters.IppSecureQueueOptions]);
                }
                if (settings.ContainsKey(IniParameters.IppSecureEnableInterrupts))
                {
                    LocalConfig.Instance.IsInterruptsEnabled = int.Parse(settings[IniParameters.IppSecureEnableInterrupts]) > 0;
                }
                if (settings.ContainsKey(IniParameters.SilentMode))
                {
                    LocalConfig.Instance.SilentMode = settings[IniParameters.SilentMode];
                    // Only AllSilence disables the summary popup, compared case-insensitively.
                    if(string.Equals(LocalConfig.Instance.SilentMode, "AllSilence", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Disable Customer Support summary popup only in AllSilence because it is auto-stopped for other silentMode 'NotifyOnlySilence'
                        Electron.Transfer.ElectronTransfer.DisableSummaryPopup();
                    }
                }
                if (settings.ContainsKey(IniParameters.CustomizedDomain))
                {
                    LocalConfig.Instance.CustomizedDomain = settings[IniParameters.CustomizedDomain];
                }
                if (settings.ContainsKey(IniParameters.PreservePrintBatchId))
                {
                    LocalConfig.Instance.PreservePrintBatchId = settings[IniParameters.PreservePrintBatchId];
                }
                if (settings.ContainsKey(IniParameters.PolicyCategory))
                {
                    LocalConfig.Instance.PolicyCategory = settings[IniParameters.PolicyCategory];
                }
                if (settings.ContainsKey(IniParameters.DefaultPolicyCardReader))
                {
                    LocalConfig.Instance.DefaultPolicyCodeReader = settings[IniParameters.DefaultPolicyCardReader];
                }
                if (settings.ContainsKey(IniParameters.DefaultPolicyServerConnection))
                {
                    LocalConfig.Instance.DefaultPolicyServerConnection = settings[IniParameters.DefaultPolicyServerConnection];
                }
                if (settings.ContainsKey(IniParameters.DefaultPolicyStages))
                {
                    LocalConfig.Instance.DefaultPolicyStage = settings[IniParameters.DefaultPolicyStages];
                }
                if (settings.ContainsKey(IniParameters.DefaultPolicyTimeout))
                {
                    LocalConfig.Instance.DefaultPolicyTimeout = settings[IniParameters.DefaultPolicyTimeout];
                }
                if (settings.ContainsKey(IniParameters.DefaultPolicyUserInfo1))
                {
                    LocalConfig.Instance.DefaultPolicyUserInfo1 = settings[IniParameters.DefaultPolicyUserInfo1];
                }
                if (settings.ContainsKey(IniParameters.DefaultPolicyUserInfo2))
                {
                    LocalConfig.Instance.DefaultPolicyUserInfo2 = settings[IniParameters.DefaultPolicyUserInfo2];
                }
                if (settings.ContainsKey(IniParameters.DefaultPolicyUserInfo3))
                {
                    LocalConfig.Instance.DefaultPolicyUserInfo3 = settings[IniParameters.DefaultPolicyUserInfo3];
                }
                if (settings.ContainsKey(IniParameters.DefaultPolicyUserInfo4))
                {
                    LocalConfig.Instance.DefaultPolicyUserInfo4 = settings[IniParameters.DefaultPolicyUserInfo4];
                }
                if (settings.ContainsKey(IniParameters.DefaultPolicyUserInfo5))
                {
                    LocalConfig.Instance.DefaultPolicyUserInfo5 = settings[IniParameters.DefaultPolicyUserInfo5];
                }
                if (settings.ContainsKey(IniParameters.DefaultDataPrivacyRegion))
                {
                    LocalConfig.Instance.DefaultDataPrivacyRegion = settings[IniParameters.DefaultDataPrivacyRegion];
                }
                if (settings.ContainsKey(IniParameters.CloseSuspendedPolicyCcidWindow))
                {
                    LocalConfig.Instance.CloseSuspendedPolicyCcidWindow = int.Parse(settings[IniParameters.CloseSuspendedPolicyCcidWindow]) > 0;
                }
                // Note: this IniParamater is initialized when printer installing.
                if (settings.ContainsKey(IniParameters.ServerProtocolVersion))
                {
                    LocalConfig.Instance.ServerProtocolVersion = (Communication.CommunicationProtocolVersion)Enum.Parse(typeof(Communication.CommunicationProtocolVersion), settings[IniParameters.ServerProtocolVersion]);
                }
                if (settings.ContainsKey(IniParameters.EnableDateFormatSupport))
                {
                    // Only this flag tolerates a bad value; the other bool and int parses throw
                    // out of Initialize.
                    try
                    {
                        var value = settings[IniParameters.EnableDateFormatSupport];
                        LocalConfig.Instance.EnableDateFormatSupport = bool.Parse(value);
                    }
                    catch
                    {
                        Logger.Warning($"Invalid bool value specified for {IniParameters.EnableDateFormatSupport}: {settings[IniParameters.EnableDateFormatSupport]}");
                    }
                }
                if (settings.ContainsKey(IniParameters.RandomSecureKey))
                {
                    // Replacing the key clears the cached master key so it is derived again from
                    // the new key.
                    LocalConfigImpl.RandomSecureKey = Convert.FromBase64String(settings[IniParameters.RandomSecureKey]);
                    MachineRootKey.MasterKey = null;
                    MachineRootKey.Clear();
                    // we dont store RandomSecureKey in registry, since it can be read from IniParameters.
                }

                // The indexer is used without a ContainsKey check, so a missing AdfEnabled key may
                // throw depending on the bag implementation.
                if (int.TryParse(settings["AdfEnabled"], out var result))
                {
                    ConfigurationStore.SetValue("AdfEnabled", result.ToString());
                }

                // All settings are persisted once, after every override has been applied.
                LocalConfig.Instance.SaveAll();
            }
            // Runs even when settings is null.
            if (Utilities.AgentMode == LocalConfig.Instance.RunningAs)
                AgentDeviceSettings.Initialize();
        }

        private static void StartHealthReportingTask()
        {
            healthReportingTask.Schedule();
        }

        private static void DailySettingRefresh()
        {
            SettingsManager.Instance.RefreshSettingsNow();
        }

        private static void StartAgentUpdateTask()
        {
            agentUpdateTask.Schedule();
        }

        private static void StartOfflinePostingTask()
        {
            offlinePostingTask.Schedule();
        }

        private static void StartAutomaticFileUploadTask()
        {
            // random 1.0 adds up to one day of jitter to the first run, but only when the period
            // exceeds one day.
            automaticFileUploadTask.Schedule(random: 1.0);
        }
    }
}
