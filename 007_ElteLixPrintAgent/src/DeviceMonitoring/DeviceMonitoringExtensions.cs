using System;
using System.ComponentModel;
using System.Globalization;

namespace ElteLix.PrintAgent.DeviceMonitoring
{
    /// <summary>
    /// Text helpers of the device monitor.
    /// </summary>
    public static class DeviceMonitoringExtensions
    {
        /// <summary>The state with its description for the log.</summary>
        public static DescriptionAttribute ToStringEntry(this DeviceState state)
        {
            switch (state)
            {
                case DeviceState.Idle: return new DescriptionAttribute("The device is idle");
                case DeviceState.Busy: return new DescriptionAttribute("The device is printing");
                case DeviceState.Offline: return new DescriptionAttribute("The device does not answer");
                case DeviceState.Error: return new DescriptionAttribute("The device reports an error");
                default: return new DescriptionAttribute("The device state is not known");
            }
        }

        /// <summary>The date and time in the text, read in the current culture.</summary>
        public static DateTime ToDateTime(this string text) => DateTime.Parse(text, CultureInfo.CurrentCulture);
    }
}
