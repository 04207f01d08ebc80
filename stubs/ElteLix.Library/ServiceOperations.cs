// Stand-in for ElteLix.Library's ServiceOperations (the Windows service control manager): service states kept in memory.
using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace ElteLix.Library
{
    public static class ServiceOperations
    {
        private static readonly Dictionary<string, ServiceControllerStatus> services = new Dictionary<string, ServiceControllerStatus>(StringComparer.OrdinalIgnoreCase);

        public static bool IsServiceInstalled(string serviceName)
        {
            lock (services)
                return services.ContainsKey(serviceName);
        }

        public static ServiceControllerStatus GetServiceStatus(string serviceName)
        {
            lock (services)
            {
                if (!services.TryGetValue(serviceName, out ServiceControllerStatus status))
                    throw new InvalidOperationException("The service '" + serviceName + "' is not installed.");
                return status;
            }
        }

        /// <summary>Installs the service if needed and puts it in the given state.</summary>
        public static void SetServiceStatus(string serviceName, ServiceControllerStatus status)
        {
            lock (services)
                services[serviceName] = status;
        }
    }
}
