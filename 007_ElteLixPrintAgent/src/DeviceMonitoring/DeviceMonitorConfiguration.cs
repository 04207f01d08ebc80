/*
 * Holds the device-monitoring settings and exposes them as read-only properties over private
 * fields. The constructor reads the settings once and then subscribes to
 * SettingsManager.Instance.SettingsChanged. Each change re-runs ReadSettings, which loads the
 * device-monitor settings and then the page-counter settings into the same fields. Readers get the
 * refreshed values the next time they read a property.
 */
using System;
using System.Collections.Generic;

namespace ElteLix.PrintAgent.DeviceMonitoring
{
    public sealed partial class DeviceMonitorConfiguration : IDeviceMonitorConfiguration
    {
        /// <summary>
        /// Names three run states alongside the separate enabled, active and passive flags.
        /// </summary>
        public enum RunMode
        {
            Disabled, Passive, Active
        }

        private bool enabled;
        private bool activeMode;
        private bool passiveMode;

        private IEnumerable<string> commnities;
        private int port;
        private int requestTimeout;
        private int snmpQueryRate;
        private int minSnmpQueryRate;

        private int replacePageCountLowerThreshold;

        private TimeSpan defaultEstimatedPrintTime;
        private TimeSpan maxEstimatedPrintTime;
        private TimeSpan minEstimatedPrintTime;
        private int defaultPpm;

        /// <summary>
        /// Unlike the other fields it is public, so it can be written directly as well as read
        /// through OverrideDeviceIpAddress.
        /// </summary>
        public string overrideDeviceIpAddress;
        private int consecutiveIdlesBeforeFinishedPrinting;

        private const string RegKeyNameDeviceMonitor = "SOFTWARE\\ElteLix\\PrintAgent\\DeviceMonitor";
        private const string RegKeyNamePageCounter = "SOFTWARE\\ElteLix\\PageCounting";

        private const int DefaultSnmpQueryRate = 1000;
        private const int DefaultMinSnmpQueryRate = 100;
        private const int DefaultReplacePageCountLowerThreshold = 1000;
        private const int DefaultDefaultEstimatedPrintTime = 60;
        private const int DefaultMinEstimatedPrintTime = 60;
        private const int DefaultMaxEstimatedPrintTime = 600;
        private const int DefaultDefaultPpm = 30;
        private const int DefaultConsecutiveIdlesBeforeFinishedPrinting = 3;


        /// <summary>
        /// Settings are read before subscribing, so the properties are filled even if no change
        /// event ever fires.
        /// </summary>
        public DeviceMonitorConfiguration()
        {
            ReadSettings();
            SettingsManager.Instance.SettingsChanged += OnSettingsChanged;
        }

        private void ReadSettings()
        {
            ReadDeviceMonitorSettings();
            ReadPageCounterSettings();
        }

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            ReadSettings();
        }

        public bool Enabled => enabled;
        public bool ActiveMode => activeMode;
        public bool PassiveMode => passiveMode;

        /// <summary>
        /// DeviceMonitoringManager gives each newly registered device only the first entry.
        /// </summary>
        public IEnumerable<string> Commnities => commnities;
        public int Port => port;
        /// <summary>
        /// Taken as milliseconds when DeviceMonitoringManager builds a new Device.
        /// </summary>
        public int RequestTimeout => requestTimeout;
        public string OverrideDeviceIpAddress => overrideDeviceIpAddress;

        /// <summary>
        /// DeviceMonitoringManager waits up to this many milliseconds between polling rounds.
        /// </summary>
        public int SnmpQueryRate => snmpQueryRate;
        public int MinSnmpQueryRate => minSnmpQueryRate;

        public int ReplacePageCountLowerThreshold => replacePageCountLowerThreshold;

        public TimeSpan DefaultEstimatedPrintTime => defaultEstimatedPrintTime;
        public TimeSpan MaxEstimatedPrintTime => maxEstimatedPrintTime;
        public TimeSpan MinEstimatedPrintTime => minEstimatedPrintTime;
        public int DefaultPpm => defaultPpm;

        /// <summary>
        /// The manager needs the idle count to exceed this value, so with 3 a job concludes on the
        /// fourth consecutive idle poll.
        /// </summary>
        public int ConsecutiveIdlesBeforeFinishedPrinting => consecutiveIdlesBeforeFinishedPrinting;
    }
}
