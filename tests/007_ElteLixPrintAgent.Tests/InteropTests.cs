using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using ElteLix.AssetManagement;
using ElteLix.AssetManagement.Library.Snmp;
using ElteLix.PrintAgent.Communication;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Contracts.AgentSettings;
using ElteLix.PrintAgent.Interop;
using ElteLix.PrintAgent.PolicyService;
using ElteLix.PrintAgent.Util;
using ElteLix.PrintAgent.WebApiServices;
using ElteLix.PrintAgent.WebHostSlim;
using Xunit;
using NotificationService = ElteLix.PrintAgent.PolicyNotificationService.PolicyNotificationService;

namespace ElteLix.PrintAgent.Tests
{
    /// <summary>
    /// The COM surface of the clientless agent, as its client page drives it.
    /// </summary>
    public class InteropTests : IDisposable
    {
        const string NotificationXml = "<Notification xmlns=\"https://eltelix.com/print/notification/1.0\"><Policy>No colour</Policy><PurgeTimeoutMilliseconds>60000</PurgeTimeoutMilliseconds></Notification>";

        readonly PrintAgentInterop interop = new PrintAgentInterop();

        public InteropTests()
        {
            CoreSettings.DataFolder = Path.Combine(Path.GetTempPath(), "ElteLixAgentTests-" + Guid.NewGuid().ToString("N"));
            // A COM client's process, where nothing else loads the configuration: Initialize does, so the settings
            // can be put.
            LocalConfig.Current = null;
            var bag = interop.CreateKeyValueBag();
            bag.SetStringValue("ClientVersion", "2.1");
            Assert.True(interop.Initialize(bag));
            PutSettings(securePullPrint: false);
        }

        public void Dispose()
        {
            interop.Stop();
            if (Directory.Exists(CoreSettings.DataFolder))
                Directory.Delete(CoreSettings.DataFolder, true);
        }

        /// <summary>Settings as the web app puts them through the beacon server.</summary>
        void PutSettings(bool securePullPrint)
        {
            var settings = Settings.Default();
            settings.Components.SecurePullPrint = securePullPrint;
            settings.SNMP = new Contracts.AgentSettings.Snmp { Enabled = true, Port = 161, Communities = new[] { "public", "corp" }, Retries = 0, TimeoutInMilliseconds = 2000 };
            interop.BeaconServer.PutSettings(new PutSettingsRequest { Settings = BeaconService.Serialize(settings) });
        }

        static string JobXml(string id, string dataUrl = null) =>
            $"<RxJob><PrintJob><Id>{id}</Id><TargetDevice>Lobby</TargetDevice><DataUrl>{dataUrl}</DataUrl></PrintJob><RequiresCgwrap>true</RequiresCgwrap></RxJob>";

        [Fact]
        public void InitializeStartAndStopDriveTheAgentAndTheGettersHandOutItsServices()
        {
            // A later Initialize (the page loaded again) takes the SNMP communities of the settings put before it.
            Assert.True(interop.Initialize(interop.CreateKeyValueBag()));
            Assert.Equal((25, false), (CoreSettings.Instance.AccountingSMTP.Port, CoreSettings.Instance.AccountingSMTP.UseSSL));
            Assert.Equal(161, CoreSettings.Instance.deviceMonitor.Port);
            Assert.Equal(new[] { "public", "corp" }, CoreSettings.Instance.deviceMonitor.ProtocolConfigurations.OfType<SnmpGetProtocolConfiguration>().Select(c => c.Community));
            Assert.Equal(MonitorConfigurationsManager.DefaultInterceptMonitorType, MonitorConfigurationsManager.DirectPrintMonitorType);

            interop.DeviceMonitor.IsActiveMode(out var active);
            Assert.False(active);
            interop.Start();
            interop.DeviceMonitor.IsActiveMode(out active);
            Assert.True(active);

            interop.NotificationService.SendPolicyNotification("Carol", "CORP", "com-job", NotificationXml, out _);
            Assert.Contains("com-job", NotificationService.Instance.GetPendingJobs("carol", "corp"));

            interop.Stop();
            interop.DeviceMonitor.IsActiveMode(out active);
            Assert.False(active);
        }

        /// <summary>
        /// The client's start opens the policy service in the client's own process, so the user's app lists and
        /// answers what the client sends through NotificationService; its stop closes the service.
        /// </summary>
        [Fact]
        public void StartOpensThePolicyServiceThroughWhichTheUserAnswersTheClientsNotifications()
        {
            // No policy host was opened in this process before (as in a COM client's process).
            typeof(PolicyServiceHostFactory).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            var previous = WebServiceHostSlim.IAuthenticationProvider.Default;
            WebServiceHostSlim.IAuthenticationProvider.Default = new PolicyNotificationTests.TestAuthentication();
            try
            {
                interop.Start();
                interop.NotificationService.SendPolicyNotification("Dave", "CORP", "com-2", NotificationXml, out _);

                using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{PolicyServiceHostFactory.Instance.Port}/PrintAgent/"), Timeout = TimeSpan.FromSeconds(20) };
                HttpResponseMessage Send(HttpMethod method, string path, string json = null) => PolicyNotificationTests.SendAs(client, "CORP\\dave", method, path, json);
                var jobs = Send(HttpMethod.Get, "PolicyNotifications/Jobs?userName=dave&domain=CORP");
                Assert.Equal("[\"com-2\"]", jobs.Content.ReadAsStringAsync().Result);
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "PolicyNotifications?jobId=com-2&userName=dave&domain=CORP", "{\"Cancel\":true}").StatusCode);

                interop.Stop();
                Assert.Throws<HttpRequestException>(() => Send(HttpMethod.Get, "PolicyNotifications/Jobs?userName=dave&domain=CORP"));
            }
            finally
            {
                WebServiceHostSlim.IAuthenticationProvider.Default = previous;
            }
        }

        [Fact]
        public void PostJobHandsTheJobToTheProcessorsOrTracksItForSecureRelease()
        {
            var beacon = interop.BeaconServer;
            beacon.PostJob(JobXml("plain-1"), null);
            Assert.Equal("plain-1", JobProcessorContext.Instance.Jobs.Single().PrintJob.Id);

            PutSettings(securePullPrint: true);
            beacon.PostJob(JobXml("secure-1"), null);
            Assert.True(File.Exists(Path.Combine(WebApiSecureDirectUtil.Folder, "secure-1.sdj")));
            Assert.True(File.Exists(Path.Combine(JobProcessorContext.Instance.FileQueue.Folder, "secure-1.xml")));
            Assert.Single(JobProcessorContext.Instance.Jobs);

            // A job the secure release cannot subscribe goes to the processors; its queued file is dropped.
            beacon.PostJob(JobXml(""), null);
            Assert.Equal(2, JobProcessorContext.Instance.Jobs.Count);
            Assert.Equal(new[] { "secure-1.xml" }, Directory.GetFiles(JobProcessorContext.Instance.FileQueue.Folder).Select(Path.GetFileName));
        }

        [Fact]
        public void PostRawJobFetchesTheJobDataAndFailsForAJobWithoutData()
        {
            var data = Path.Combine(CoreSettings.DataFolder, "job.prn");
            Directory.CreateDirectory(CoreSettings.DataFolder);
            File.WriteAllText(data, "%!PS");

            interop.BeaconServer.PostRawJob(JobXml("raw-1", data), "<LogicalPrinter><Name>Lobby</Name></LogicalPrinter>");

            Assert.Throws<InvalidOperationException>(() => interop.BeaconServer.PostRawJob(JobXml("raw-2"), "<LogicalPrinter />"));
            Assert.Throws<FileNotFoundException>(() => interop.BeaconServer.PostRawJob(JobXml("raw-3", data + ".missing"), "<LogicalPrinter />"));
        }

        [Fact]
        public void BeaconServerAnswersSettingsUserPolicyAndTelemetry()
        {
            var beacon = interop.BeaconServer;
            Assert.Contains("<Communities", beacon.GetSettings(1));

            File.WriteAllText(UserPolicyService.PoliciesPath, "[{\"UserName\":\"alice\",\"Domain\":\"CORP\",\"Policies\":[\"MonoOnly\"]}]");
            var answer = beacon.GetUserPolicyInformation("<GetUserPolicyInformationRequest><UserName>Alice</UserName><Domain>corp</Domain></GetUserPolicyInformationRequest>");
            Assert.Contains("<string>MonoOnly</string>", answer);
            Assert.Contains("<string>SecureDirect</string>", answer);
            Assert.Null(beacon.GetUserPolicyInformation("<Request><UserName>bob</UserName></Request>"));

            var before = WebApiService.ReportedTelemetryEvents.Count;
            beacon.ReportTelemetryEvent("{}");
            SpinWait.SpinUntil(() => WebApiService.ReportedTelemetryEvents.Count > before, TimeSpan.FromSeconds(10));
            Assert.IsType<TelemetryEvent>(WebApiService.ReportedTelemetryEvents.Last());
        }

        [Fact]
        public void SnmpLookupAnswersForAKnownDeviceByAddressOrNameOnly()
        {
            void WriteDevice(string community) => File.WriteAllText(AssetManagementStandIn.StateFile,
                "{\"Devices\":[{\"IpAddress\":\"127.0.0.3\",\"HostName\":\"lobby.example\",\"Community\":\"" + community + "\",\"Values\":{\"manufacturer\":\"Acme\",\"model\":\"Laser 9\"}}]}");
            WriteDevice("public");
            try
            {
                var byAddress = interop.AssetManagement.GetInformationSnmp("127.0.0.3");
                Assert.Equal("Laser 9", Interop.AssetManagement.TransformToSnmp(byAddress).PrinterModel);
                Assert.Equal("Acme", interop.AssetManagement.GetInformationSnmp("lobby.example").GetValueAsString("manufacturer"));
                Assert.Null(interop.AssetManagement.GetInformationSnmp("127.0.0.4"));

                // A device with another community than the default one does not answer.
                WriteDevice("private");
                Assert.Null(interop.AssetManagement.GetInformationSnmp("127.0.0.3"));
            }
            finally
            {
                File.Delete(AssetManagementStandIn.StateFile);
            }
        }
    }
}
