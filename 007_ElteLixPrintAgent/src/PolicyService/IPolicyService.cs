using System.ComponentModel;
using Newtonsoft.Json.Linq;
using ElteLix.PrintAgent.WebHostSlim;

namespace ElteLix.PrintAgent.PolicyService
{
    /// <summary>
    /// The Policy Notification service definition.
    /// </summary>
    [ServiceContract]
    public interface IPolicyService
    {
        /// <summary>
        /// Gets a list of job identifiers that are pending for the specified user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="domain">The domain.</param>
        /// <returns></returns>
        [WebInvoke(UriTemplate = "PolicyNotifications/Jobs?userName={userName}&domain={domain}", Method = "GET", ResponseFormat = WebMessageFormat.Json)]
        [Category("RequireAuthorization")]
        string[] GetPendingJobs(string userName, string domain);

        /// <summary>
        /// Gets policy notification details for the specified job and user.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="domain">The domain.</param>
        /// <returns></returns>
        [WebInvoke(UriTemplate = "PolicyNotifications?jobId={jobId}&userName={userName}&domain={domain}", Method = "GET", ResponseFormat = WebMessageFormat.Json)]
        [Category("RequireAuthorization")]
        JObject GetPolicyNotification(string jobId, string userName, string domain);

        /// <summary>
        /// Sends a User Policy notification response (resume or cancel).
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="domain">The domain.</param>
        /// <param name="response">if set to <c>if printing should resume pass true, else pass false.</c> [response].</param>
        [WebInvoke(UriTemplate = "PolicyNotifications?jobId={jobId}&userName={userName}&domain={domain}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Category("RequireAuthorization")]
        void SendUserPolicyResponse(string jobId, string userName, string domain, SendPolicyResponseRequest response);

        /// <summary>
        /// Gets the authentication details (if any).
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="domain">The domain.</param>
        /// <returns>Authentication information as a JSON object.</returns>
        [WebInvoke(UriTemplate = "Authentication?jobId={jobId}&userName={userName}&domain={domain}", Method = "GET", ResponseFormat = WebMessageFormat.Json)]
        [Category("RequireAuthorization")]
        JObject GetAuthentication(string jobId, string userName, string domain);

        /// <summary>
        /// Sends the authentication response (with the specified reference key for a 2nd factor).
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="domain">The domain.</param>
        /// <param name="response">The response.</param>
        [WebInvoke(UriTemplate = "Authentication?jobId={jobId}&userName={userName}&domain={domain}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Category("RequireAuthorization")]
        void SendAuthenticationResponse(string jobId, string userName, string domain, SendAuthenticationResponseRequest response);
    }
}
