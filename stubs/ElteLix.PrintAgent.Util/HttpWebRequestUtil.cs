// Stand-in for the clientless agent's HttpWebRequestUtil: the values the interop client passes for telemetry requests.
using System.Collections.Generic;
using System.Reflection;

namespace ElteLix.PrintAgent.Util
{
    public static class HttpWebRequestUtil
    {
        static readonly Dictionary<string, string> telemetrySettings = new Dictionary<string, string>();

        /// <summary>Takes every value of the client's key-value bag (an object with GetKeys and GetValueAsString).</summary>
        public static void InitializeTelemetryInteropRequest(object settings)
        {
            lock (telemetrySettings)
            {
                telemetrySettings.Clear();
                if (settings == null)
                    return;
                var type = settings.GetType();
                var getValue = type.GetMethod("GetValueAsString", new[] { typeof(string) });
                foreach (var key in (string[])type.GetMethod("GetKeys", System.Type.EmptyTypes).Invoke(settings, null))
                    telemetrySettings[key] = (string)getValue.Invoke(settings, new object[] { key });
            }
        }
    }
}
