/*
 * Web-facing front for the notification store. Each endpoint first checks that the authenticated
 * caller matches the user and domain named in the request, then forwards to
 * IPolicyNotificationStore. The two request classes are data contracts for response bodies.
 * Authentication itself is handed to the WebServiceHostSlim default provider.
 */
namespace ElteLix.PrintAgent.PolicyService
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Principal;
    using System.Threading;
    using Logging;
    using Newtonsoft.Json.Linq;
    using Interop;
    using System.Collections.Specialized;
    using WebHostSlim;

    /// <summary>
    /// Cancel is marked required, so a body without it fails deserialization before the store is
    /// called.
    /// </summary>
    [DataContract]
    public class SendPolicyResponseRequest
    {
        private bool cancel;

        [DataMember(IsRequired = true)]
        public bool Cancel
        {
            get => cancel;
            set => cancel = value;
        }
    }

    [DataContract]
    public class SendAuthenticationResponseRequest
    {
        private string suppliedId;
        private string suppliedPassword;

        /// <summary>
        /// With no Name set, the lowercase property names become the member names in the request
        /// body.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string userSuppliedId
        {
            get => suppliedId;
            set => suppliedId = value;
        }

        [DataMember(IsRequired = true)]
        public string password
        {
            get => suppliedPassword;
            set => suppliedPassword = value;
        }
    }

    public sealed class PolicyService : IPolicyService, WebServiceHostSlim.IAuthenticationProvider
    {
        public PolicyService(IPolicyNotificationStore notificationStore)
        {
            this.notificationStore = notificationStore;
        }

        private IPolicyNotificationStore PolicyNotificationStore => this.notificationStore;

        public string[] GetPendingJobs(string userName, string domain)
        {
            this.ValidateRemoteUser(userName, domain);
            return PolicyNotificationStore.GetPendingJobs(userName, domain);
        }

        public JObject GetPolicyNotification(string jobId, string userName, string domain)
        {
            this.ValidateRemoteUser(userName, domain);
            return PolicyNotificationStore.GetNotificationDetails(jobId, userName, domain);
        }

        public void SendUserPolicyResponse(string jobId, string userName, string domain, SendPolicyResponseRequest response)
        {
            this.ValidateRemoteUser(userName, domain);
            PolicyNotificationStore.SetNotificationResponse(jobId, userName, domain, response.Cancel);
        }

        public JObject GetAuthentication(string jobId, string userName, string domain)
        {
            this.ValidateRemoteUser(userName, domain);
            return PolicyNotificationStore.GetAuthenticationDetails(jobId, userName, domain);
        }

        public void SendAuthenticationResponse(string jobId, string userName, string domain, SendAuthenticationResponseRequest response)
        {
            this.ValidateRemoteUser(userName, domain);
            PolicyNotificationStore.SetAuthenticationResponse(jobId, userName, domain, response.userSuppliedId, response.password);
        }

        private readonly IPolicyNotificationStore notificationStore;

        private void ValidateRemoteUser(string username, string domain)
        {
            // An unauthenticated thread yields an empty name, which matches no accepted form and
            // so throws.
            var remoteUser = Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty;

            if (remoteUser.Equals("NT AUTHORITY\\SYSTEM"))
                return; // The remoteUser can be "NT AUTHORITY\\SYSTEM", since CDCS service is part of "LocalSystem" and it forwards the IPP notification to the Agent here.

            // Used only in the error message.
            var expectedUsername = username + "@";
            var expectedDomainUser = domain + "\\" + username;
            
            // Example: caller "CORP\ann" with user "ann" and domain "corp" passes, since the
            // comparison ignores case.
            var status = remoteUser.Equals(expectedDomainUser, StringComparison.InvariantCultureIgnoreCase)
                     || IsMatchingPrincipalName(remoteUser, username, domain);

            if (!status)
                throw new InvalidOperationException($"The calling user [{remoteUser}] does not match the provided user/domain [{expectedUsername}].");
        }

        private static bool IsMatchingPrincipalName(string remoteUser, string username, string domain)
        {
            var separator = remoteUser.LastIndexOf('@');
            // Splits at the last '@'. A name that starts with '@' or lacks one, or an empty user
            // or domain, is rejected.
            if (separator <= 0 || string.IsNullOrEmpty(username) || string.IsNullOrEmpty(domain))
                return false;

            var account = remoteUser.Substring(0, separator);
            var suffix = remoteUser.Substring(separator + 1);

            return account.Equals(username, StringComparison.InvariantCultureIgnoreCase)
                && (suffix.Equals(domain, StringComparison.InvariantCultureIgnoreCase)
                    || suffix.StartsWith(domain + ".", StringComparison.InvariantCultureIgnoreCase));
        }

        string WebHostSlim.WebServiceHostSlim.IAuthenticationProvider.GetAuthenticateHeaderValue(System.Uri requestUri)
        {
            return WebHostSlim.WebServiceHostSlim.IAuthenticationProvider.GetDefaultAuthenticateHeaderValue(requestUri);
        }

        /// <summary>
        /// Authentication is fully delegated to the default provider.
        /// </summary>
        System.Security.Principal.IPrincipal WebHostSlim.WebServiceHostSlim.IAuthenticationProvider.Authenticate(System.Uri requestUri, System.Collections.Specialized.NameValueCollection headers)
        {
            return WebHostSlim.WebServiceHostSlim.IAuthenticationProvider.Default.Authenticate(requestUri, headers);
        }
    }
}
