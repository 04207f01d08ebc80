using System;
using System.Linq;
using ElteLix.Library;

namespace ElteLix.PrintAgent.DeviceMonitoring
{
    /// <summary>
    /// Reads the device monitor settings from HKLM\SOFTWARE\ElteLix\PrintAgent\DeviceMonitor and the page counter
    /// settings from HKLM\SOFTWARE\ElteLix\PageCounting; a missing value takes its default.
    /// </summary>
    public sealed partial class DeviceMonitorConfiguration
    {
        private void ReadDeviceMonitorSettings()
        {
            var mode = Enum.TryParse(Convert.ToString(RegistryOperations.ReadRegistryValue(RegKeyNameDeviceMonitor, "Mode", nameof(RunMode.Disabled))), true, out RunMode runMode)
                ? runMode : RunMode.Disabled;
            enabled = mode != RunMode.Disabled;
            activeMode = mode == RunMode.Active;
            passiveMode = mode == RunMode.Passive;

            var communities = RegistryOperations.ReadRegistryValue(RegKeyNameDeviceMonitor, "Communities", "public");
            commnities = (communities as string[] ?? Convert.ToString(communities).Split(',')).Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
            port = ReadInt(RegKeyNameDeviceMonitor, "Port", 161);
            requestTimeout = ReadInt(RegKeyNameDeviceMonitor, "RequestTimeout", 2000);
            snmpQueryRate = ReadInt(RegKeyNameDeviceMonitor, "SnmpQueryRate", DefaultSnmpQueryRate);
            minSnmpQueryRate = ReadInt(RegKeyNameDeviceMonitor, "MinSnmpQueryRate", DefaultMinSnmpQueryRate);
            if (snmpQueryRate < minSnmpQueryRate) snmpQueryRate = minSnmpQueryRate;
            consecutiveIdlesBeforeFinishedPrinting = ReadInt(RegKeyNameDeviceMonitor, "ConsecutiveIdlesBeforeFinishedPrinting", DefaultConsecutiveIdlesBeforeFinishedPrinting);
            overrideDeviceIpAddress = Convert.ToString(RegistryOperations.ReadRegistryValue(RegKeyNameDeviceMonitor, "OverrideDeviceIpAddress", null));
        }

        private void ReadPageCounterSettings()
        {
            replacePageCountLowerThreshold = ReadInt(RegKeyNamePageCounter, "ReplacePageCountLowerThreshold", DefaultReplacePageCountLowerThreshold);
            defaultEstimatedPrintTime = TimeSpan.FromSeconds(ReadInt(RegKeyNamePageCounter, "DefaultEstimatedPrintTime", DefaultDefaultEstimatedPrintTime));
            minEstimatedPrintTime = TimeSpan.FromSeconds(ReadInt(RegKeyNamePageCounter, "MinEstimatedPrintTime", DefaultMinEstimatedPrintTime));
            maxEstimatedPrintTime = TimeSpan.FromSeconds(ReadInt(RegKeyNamePageCounter, "MaxEstimatedPrintTime", DefaultMaxEstimatedPrintTime));
            defaultPpm = ReadInt(RegKeyNamePageCounter, "DefaultPpm", DefaultDefaultPpm);
        }

        private static int ReadInt(string keyPath, string valueName, int defaultValue)
        {
            return RegistryOperations.ReadDWordRegistryValue(keyPath, valueName, out var value) ? value : defaultValue;
        }
    }
}
