using System;
using System.Linq;
using Microsoft.Win32;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Support;
using ElteLix.PsLib;
using Registry = ElteLix.PsLib.Registry;
using AgentSettings = ElteLix.PrintAgent.Contracts.AgentSettings;

namespace ElteLix.PrintAgent.Logging
{
    /// <summary>
    /// Class used by the Agent manager to synchronize the current Logging mode with Agent Services and Injected library. This
    /// class Listens to settings changed events,re-reads registry key and makes runtime logging level changes.
    /// </summary>
    class LoggingManager
    {
        private LoggingManager()
        {
            Logger.Log("[LoggingManager] Initializing and listening for SettingsChanged events.");
            if (SettingsManager.Instance.SettingsLoaded)
            {
                ReadSettings();
            }
            SettingsManager.Instance.SettingsChanged += OnSettingsChanged;
        }
        private static LoggingManager _instance;
        private AgentSettings.LoggingLevel? _currentServiceLoggingLevel;
        private AgentSettings.LoggingLevel? _currentInjectedLoggingLevel;
        /// <summary>
        /// To be called by LM to perform runtime logging level change.
        /// </summary>
        public static void Start()
        {
            _instance = new LoggingManager();
        }


        /// <summary>
        /// Event handler to be invoked when Agent settings are changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSettingsChanged(object sender, EventArgs e)
        {
            //Parse readerSettings and apply verbose toggle changes
            ReadSettings();
        }

    
        /// <summary>
        /// Private helper, should be called whenever we want to reread local logging level reg and change existing log level.
        /// </summary>
        private void ReadSettings()
        {   
            var serviceLoggingLevel = (AgentSettings.LoggingLevel?)Registry.LocalMachine.GetIntValue(Registry.KeyPrintAgentLogging, Registry.ValueServiceVerbose, null);
            var injectedLoggingLevel = (AgentSettings.LoggingLevel?)Registry.LocalMachine.GetIntValue(Registry.KeyPrintAgentLogging, Registry.ValueInjectedVerbose, null);
            //Runtime changes to datalog and logging
            ChangeLogging(serviceLoggingLevel ?? AgentSettings.LoggingLevel.Default, injectedLoggingLevel ?? AgentSettings.LoggingLevel.Default);
            // Signals the change event for the agent key once the levels are written, so its
            // readers reload the new ones.
            Registry.LocalMachine.GetChangeEvent(Registry.KeyPrintAgent)
                .SetValue(true);
        }
       
        //Helper to change logging level across datalog c++ file logging and C# file logging
        private bool ChangeLogging(AgentSettings.LoggingLevel? serviceLoggingLevel, AgentSettings.LoggingLevel? injectedLoggingLevel)
        {
            bool didChangeLogging = false;
            try {
                //Service logging can be changed dynamically using parameter changes, injected logging needs a restart
                //of spooler service, will be taken care by ApplyChanges() flow
                var logRegistry = Registry.LocalMachine.OpenSubKey(Registry.KeyPrintAgentLogging, true);
                if (serviceLoggingLevel != null) {
                    didChangeLogging |= ChangeLoggingUnderKey(logRegistry, Registry.ValueServiceEventSources, serviceLoggingLevel.Value);
                }
                if (injectedLoggingLevel != null) {
                    didChangeLogging |= ChangeLoggingUnderKey(logRegistry, Registry.ValueInjectedEventSources, injectedLoggingLevel.Value);
                }
            }
            catch (Exception ex) {
                Logger.LogWarning("Error while setting logging to serviceLevel = {0}, injectedLevel={1}. {2}",
                    serviceLoggingLevel.ToStringInvariant(), injectedLoggingLevel.ToStringInvariant(), ex.ToLoggableString());
            }
            return didChangeLogging;
        }

       private bool ChangeLoggingUnderKey(string parentKeyName, AgentSettings.LoggingLevel? serviceLoggingLevel, AgentSettings.LoggingLevel? injectedLoggingLevel) {
            var logRegistry = Registry.LocalMachine.OpenSubKey(parentKeyName, true);
            bool didChange = false;
            if (serviceLoggingLevel != null)
                didChange |= ChangeLoggingUnderKey(logRegistry, parentKeyName, serviceLoggingLevel.Value);
            if (injectedLoggingLevel != null)
                didChange |= ChangeLoggingUnderKey(logRegistry, parentKeyName, injectedLoggingLevel.Value);
            return didChange;
        }

        /// <summary>
        /// Ordinary sub keys take the requested level. Profiler and page counter keys are only
        /// turned to verbose (1) when verbose logging is on, and never turned back.
        /// </summary>
        private bool ChangeLoggingUnderKey(RegistryKey logRegistry, string parentKeyName, AgentSettings.LoggingLevel loggingLevel) 
        {
            bool didChange = false;
            foreach (var keyName in logRegistry.GetSubKeyNames()) {
                var isProfilerKey = IsProfilerKey(keyName);
                var isPageCounterKey = IsPageCounterKey(keyName);
                if (!isProfilerKey && !isPageCounterKey) {
                    var currentLoggingLevel = logRegistry.GetIntValue(keyName, PrintAgentNames.kRegVerboseLogging);
                    if (currentLoggingLevel != (int)loggingLevel) {
                        didChange = true;
                        Logger.LogVerbose("Changing logging level from {0} to {1} for {2}\\{3}", currentLoggingLevel, (int)loggingLevel, parentKeyName, keyName);
                        logRegistry.SetValue(keyName, PrintAgentNames.kRegVerboseLogging, (int)loggingLevel, RegistryValueKind.DWord);
                        // Signals the change event after writing so the owning component reloads
                        // its level.
                        logRegistry.GetChangeEvent(keyName).SetValue(true);
                    }
                } else {
                    if (Logger.IncludeVerbose && logRegistry.GetIntValue(keyName, PrintAgentNames.kRegVerboseLogging) != 1) {
                        Logger.LogVerbose("Setting verbose logging on for {0}\\{1}", parentKeyName, keyName);
                        logRegistry.SetValue(keyName, PrintAgentNames.kRegVerboseLogging, 1, RegistryValueKind.DWord);
                        // Page counter changes skip the change event, so nothing is restarted for
                        // them.
                        if (isProfilerKey)  // no need to restart service for page counter settings changes
                            logRegistry.GetChangeEvent(keyName).SetValue(true);
                    }
                }
            }
            return didChange;
        }

        private bool IsProfilerKey(string keyName) {
            return keyName == PrintAgentNames.kRegIdleTimeProfiler || keyName == PrintAgentNames.kRegJobMailProfiler ||
                keyName == PrintAgentNames.kRegScanMailProfiler;
        }

        private static bool IsPageCounterKey(string keyName) {
            return keyName == PrintAgentNames.kRegPageCounter;
        }

        static bool ReadBoolRegValue(RegistryKey registry, string keyName, bool defaultValue) {
            int value = registry.GetIntValue(keyName) ?? (defaultValue ? 1 : 0);
            return value != 0;
        }
        static int ReadIntRegValue(RegistryKey registry, string keyName, int defaultValue) {
            int value = registry.GetIntValue(keyName) ?? defaultValue;
            return value;
        }

        [Flags]
        private enum ECategory {
            KCategoryDefault = 1,
            KCategoryPS = 65536,
            KCategoryPSCom = 131072,
        }

        private enum EFilter {
            KFilterCategory = 1,
            KFilterType = 2,
            KFilterAll = 3,
        }

        [Flags]
        private enum EOption {
            KShowTime = 1,
            KShowProcess = 2,
            KShowThread = 4,
            KShowCategory = 8,
            KShowType = 16,
            KShowSource = 32,
            KShowAll = 63,
        }

        [Flags]
        private enum EType {
            KTypeError = 1,
            KTypeWarning = 2,
            KTypeInfo = 4,
            KTypeDebug = 8,
        }
    }
}
