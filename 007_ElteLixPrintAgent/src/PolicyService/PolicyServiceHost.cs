/*
 * Owns the web host that serves the policy service at a base URI, along with a named pipe channel.
 * The channel's static pipe name and service URI are set before it is constructed. Start opens the
 * host, Stop disposes it, and Dispose stops the host and also releases the channel.
 */
namespace ElteLix.PrintAgent.PolicyService
{
    using System;
    using WebHostSlim;
    using SecurePullPrint.Service;

    public class PolicyServiceHost
    {
        private IPolicyService policyService;
        private Uri baseUri;
        private NamedPipeChannel namedPipeChannel;
        public const string PolicySppSessionTicketGrantingPipePipeName = "PolicySppSessionTicketGrantingPipe";
        private WebServiceHostSlim serviceHost;

        public PolicyServiceHost(IPolicyService policyService, Uri baseUri)
        {
            PolicyService = policyService;
            BaseUrI = baseUri;
            // Static settings are assigned before the channel is constructed, and they apply to
            // the NamedPipeChannel type as a whole rather than to this one instance.
            NamedPipeChannel.PipeName = PolicySppSessionTicketGrantingPipePipeName;
            NamedPipeChannel.LocalServiceUri = baseUri;
            namedPipeChannel = new NamedPipeChannel();

        }

        public void Start()
        {
            var agencyName = Logging.Logger.AgencyName;
            // The log agency name is swapped only while the host opens, and finally restores it
            // even if Open throws.
            Logging.Logger.AgencyName = this.GetType().Name;
            try
            {
                serviceHost = new WebServiceHostSlim(PolicyService);
                serviceHost.Open(this.BaseUrI);
            }
            finally
            {
                Logging.Logger.AgencyName = agencyName;
            }
        }

        public void Stop()
        {
            serviceHost?.Dispose();
            serviceHost = null;
        }

        public void Dispose()
        {
            Stop();
            namedPipeChannel.Dispose();
            namedPipeChannel = null;
        }

        private IPolicyService PolicyService
        {
            get => this.policyService;
            set => this.policyService = value;
        }

        private Uri BaseUrI
        {
            get => this.baseUri;
            set => this.baseUri = value;
        }

        public int Port => this.BaseUrI.Port;
    }
}
