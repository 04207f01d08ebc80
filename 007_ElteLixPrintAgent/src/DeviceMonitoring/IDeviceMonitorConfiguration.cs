/*
 * Read-only settings for device monitoring, covering whether and in which modes it runs, how
 * devices are queried, and the limits used to judge a job's page count and print time.
 */
using System;
using System.Collections.Generic;

namespace ElteLix.PrintAgent.DeviceMonitoring
{
    public interface IDeviceMonitorConfiguration
    {
        bool Enabled { get;  }
        bool ActiveMode { get;  }
        bool PassiveMode { get; }
        IEnumerable<string> Commnities { get; }
        int Port { get; }
        int RequestTimeout { get; }
        int SnmpQueryRate { get; }
        int MinSnmpQueryRate { get; }
        int ReplacePageCountLowerThreshold { get; }
        /// <summary>
        /// The default, minimum and maximum estimated print times are separate values, and this
        /// interface does not enforce any ordering among them.
        /// </summary>
        TimeSpan DefaultEstimatedPrintTime { get; }
        TimeSpan MinEstimatedPrintTime { get; }
        TimeSpan MaxEstimatedPrintTime { get; }
        int DefaultPpm { get; }
        int ConsecutiveIdlesBeforeFinishedPrinting { get; }
        string OverrideDeviceIpAddress { get; }

    }
}
