using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using ElteLix.PrintAgent.PolicyService;
using ElteLix.PrintAgent.WebHostSlim;
using Newtonsoft.Json.Linq;
using Xunit;
using NotificationService = ElteLix.PrintAgent.PolicyNotificationService.PolicyNotificationService;

namespace ElteLix.PrintAgent.Tests
{
    public class PolicyNotificationTests
    {
        const string NotificationXml = "<Notification xmlns=\"https://eltelix.com/print/notification/1.0\"><Policy>No colour</Policy><PurgeTimeoutMilliseconds>60000</PurgeTimeoutMilliseconds></Notification>";

        /// <summary>
        /// A notification for a user with no client app (no user sessions here) stays pending for the client to poll.
        /// </summary>
        static NotificationService StoreWithPendingJob()
        {
            var store = new NotificationService();
            store.SendPolicyNotification("Alice", "CORP", "job-1", NotificationXml, out _);
            return store;
        }

        [Fact]
        public void NotificationStoreMatchesUserAndDomainIgnoringCase()
        {
            var store = StoreWithPendingJob();

            Assert.Equal(new[] { "job-1" }, store.GetPendingJobs("ALICE", "corp"));
            Assert.Empty(store.GetPendingJobs("bob", "corp"));
            var details = store.GetNotificationDetails("job-1", "alice", "Corp");
            Assert.Equal("No colour", (string)details.SelectToken("Notification.Policy"));
            Assert.Empty(store.GetAuthenticationDetails("job-2", "alice", "corp"));

            // A newer notification for the same job replaces the pending one.
            store.SendPolicyNotification("alice", "corp", "job-1", NotificationXml.Replace("No colour", "Duplex only"), out _);
            Assert.Equal("Duplex only", (string)store.GetNotificationDetails("job-1", "ALICE", "CORP").SelectToken("Notification.Policy"));
        }

        /// <summary>Authenticates a caller from an "Authorization: Test DOMAIN\user" header (no Windows accounts here).</summary>
        internal sealed class TestAuthentication : WebServiceHostSlim.IAuthenticationProvider
        {
            public string GetAuthenticateHeaderValue(Uri requestUri) => "Test";

            public IPrincipal Authenticate(Uri requestUri, NameValueCollection headers)
            {
                var value = headers["Authorization"];
                return value != null && value.StartsWith("Test ") ? new GenericPrincipal(new GenericIdentity(value.Substring(5)), null) : null;
            }
        }

        /// <summary>Calls the policy service as the caller that TestAuthentication reads (null: anonymous).</summary>
        internal static HttpResponseMessage SendAs(HttpClient client, string caller, HttpMethod method, string path, string json = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (caller != null) request.Headers.TryAddWithoutValidation("Authorization", "Test " + caller);
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return client.Send(request);
        }

        /// <summary>
        /// With the default provider the policy service hands each caller on to Windows authentication, which the
        /// listener asks for before the service is reached (the host shows its listener to nobody: read by reflection).
        /// </summary>
        [Fact]
        public void PolicyServiceAsksTheCallerForWindowsAuthentication()
        {
            PolicyServiceHostFactory.InitializeInstance(new NotificationService());
            var host = PolicyServiceHostFactory.Instance;
            try
            {
                host.Start();
                var slimHost = typeof(PolicyServiceHost).GetField("serviceHost", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host);
                var listener = (HttpListener)typeof(WebServiceHostSlim).GetField("listener", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(slimHost);
                Assert.Equal(AuthenticationSchemes.IntegratedWindowsAuthentication, listener.AuthenticationSchemeSelectorDelegate(null));

                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
                var anonymous = client.GetAsync($"http://127.0.0.1:{host.Port}/PrintAgent/PolicyNotifications/Jobs?userName=alice&domain=CORP").Result;
                Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
            }
            finally
            {
                host.Dispose();
            }
        }

        [Fact]
        public void PolicyServiceAnswersOnLoopbackOnlyTheNamedUser()
        {
            var store = StoreWithPendingJob();
            var previous = WebServiceHostSlim.IAuthenticationProvider.Default;
            WebServiceHostSlim.IAuthenticationProvider.Default = new TestAuthentication();
            PolicyServiceHostFactory.InitializeInstance(store);
            var host = PolicyServiceHostFactory.Instance;
            try
            {
                host.Start();
                Assert.True(host.Port >= PolicyServiceHostFactory.DefaultPort);
                using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{host.Port}/PrintAgent/"), Timeout = TimeSpan.FromSeconds(20) };
                HttpResponseMessage Send(HttpMethod method, string path, string caller, string json = null) => SendAs(client, caller, method, path, json);
                const string query = "jobId=job-1&userName=alice&domain=CORP";

                foreach (var caller in new[] { "CORP\\alice", "alice@corp.example.com", "ALICE@CORP", "NT AUTHORITY\\SYSTEM" })
                {
                    var jobs = Send(HttpMethod.Get, "PolicyNotifications/Jobs?userName=alice&domain=CORP", caller);
                    Assert.Equal(HttpStatusCode.OK, jobs.StatusCode);
                    Assert.Equal(new[] { "job-1" }, JArray.Parse(jobs.Content.ReadAsStringAsync().Result).Values<string>());
                }
                foreach (var caller in new[] { "CORP\\bob", "alice@corpx.com", "@CORP", "OTHER\\alice" })
                    Assert.False(Send(HttpMethod.Get, "PolicyNotifications/Jobs?userName=alice&domain=CORP", caller).IsSuccessStatusCode, caller);
                Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "PolicyNotifications/Jobs?userName=alice&domain=CORP", null).StatusCode);

                var details = Send(HttpMethod.Get, "PolicyNotifications?" + query, "CORP\\alice");
                Assert.Equal("No colour", (string)JObject.Parse(details.Content.ReadAsStringAsync().Result).SelectToken("Notification.Policy"));
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "Authentication?" + query, "CORP\\alice").StatusCode);
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "Authentication?" + query, "CORP\\alice", "{\"userSuppliedId\":\"4711\",\"password\":\"pw\"}").StatusCode);
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "PolicyNotifications?" + query, "CORP\\alice", "{\"Cancel\":true}").StatusCode);
                Assert.Equal(HttpStatusCode.BadRequest, Send(HttpMethod.Post, "PolicyNotifications?" + query, "CORP\\alice", "{}").StatusCode);
                Assert.False(Send(HttpMethod.Post, "PolicyNotifications?" + query, "CORP\\bob", "{\"Cancel\":false}").IsSuccessStatusCode);
            }
            finally
            {
                host.Dispose();
                WebServiceHostSlim.IAuthenticationProvider.Default = previous;
            }
        }
    }
}
