using Newtonsoft.Json.Linq;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// Defines the methods available for the Policy Notification service (to store and retrieve stored notifications).
    /// </summary>
    /// <seealso cref="ElteLix.PrintAgent.Interop.IPolicyNotificationService" />
    public interface IPolicyNotificationStore
    {
        /// <summary>
        /// Gets the pending jobs (with policy violations etc) for the specified user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="domain">The domain.</param>
        /// <returns>A list of pending job identifiers</returns>
        string[] GetPendingJobs(string user, string domain);

        /// <summary>
        /// Gets the notification details (if any) for the specified job and user.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="user">The user.</param>
        /// <param name="domain">The domain.</param>
        /// <returns>An object containing any notification details for the client to process.</returns>
        JObject GetNotificationDetails(string jobId, string user, string domain);

        /// <summary>
        /// Sets the response (from the user) to the specific notification.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="user">The user.</param>
        /// <param name="domain">The domain.</param>
        /// <param name="cancel">print job if no is cancelled, if yes it resumes.</param>
        void SetNotificationResponse(string jobId, string user, string domain, bool cancel);

        /// <summary>
        /// Gets the authentication details (if any) for the specified job and user.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="user">The user.</param>
        /// <param name="domain">The domain.</param>
        /// <returns></returns>
        JObject GetAuthenticationDetails(string jobId, string user, string domain);

        /// <summary>
        /// Sets the authentication response with the specified authentication key and password.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="user">The user.</param>
        /// <param name="domain">The domain.</param>
        /// <param name="userSuppliedId">The user supplied identifier.</param>
        /// <param name="password">The password.</param>
        void SetAuthenticationResponse(string jobId, string user, string domain, string userSuppliedId, string password);
    }
}
