/*
 * Builds the PolicyServiceHost that the rest of the agent reaches through Instance. The default
 * endpoint is computed once, when the type is first used, from the first port at or above 9191
 * that has no active TCP listener. InitializeInstance replaces any earlier instance and uses that
 * endpoint unless a base URI is passed.
 */
namespace ElteLix.PrintAgent.PolicyService
{
    using System;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Linq;
    using Interop;

    public static class PolicyServiceHostFactory
    {
        public const int DefaultPort = 9191;
        private static PolicyServiceHost instance;
        /// <summary>
        /// Fixed at type initialization, so a port taken later is not rechecked.
        /// </summary>
        private static readonly string DefaultServiceEndpoint = string.Format("http://127.0.0.1:{0}/PrintAgent", FindAvailablePort(DefaultPort));

        public static void InitializeInstance(IPolicyNotificationStore policyNotificationStore, Uri baseUri = null)
        {
            instance = new PolicyServiceHost(new PolicyService(policyNotificationStore), baseUri ?? PolicyServiceUriBuilder.Uri);
        }

        public static PolicyServiceHost Instance
        {
            get
            {
                return instance;
            }
        }

        private static UriBuilder PolicyServiceUriBuilder
        {
            get => new UriBuilder(DefaultServiceEndpoint);
        }

        private static int FindAvailablePort(int defaultPort)
        {
            // Evaluate current system tcp connections.  This is the same information provided
            // by the netstat command line utility.
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

            int port = defaultPort;
            // Listeners are queried again on each step. Example: with 9191 and 9192 busy, 9193 is
            // returned.
            while (ipGlobalProperties.GetActiveTcpListeners().Any(x => x.Port == port))
            {
                port++;
            }

            return port;
        }

        public static bool IsInitialized => PolicyServiceHostFactory.instance != null;
    }
}
