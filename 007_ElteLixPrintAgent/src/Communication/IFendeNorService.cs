/*
 * Declares the agent's identity and the calls the agent makes to a remote service. IAgentIdentity
 * carries the customer, agent id, version and a consumer key with its secret held as bytes. The
 * client interface groups the job, user, policy, telemetry, data-protection and queue requests.
 */
using System;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Contracts.AgentSettings;
using ElteLix.SecurePullPrint.Service;

using ElteLix.PrintAgent;

namespace ElteLix.PrintAgent.Communication
{
    public interface IAgentIdentity
    {
        string Customer { get; }
        string AgentId { get; }
        string AgentVersion { get; }
        string ConsumerKey { get; }
        byte[] ConsumerSecret { get; }
    }

    public enum CommunicationProtocolVersion
    {
        /// <summary>
        /// V1 and V2 are pinned to 1 and 2, so their numbers stay fixed even if members are
        /// reordered or added.
        /// </summary>
        V1 = 1,
        V2 = 2,
    }

    public interface IFendeNorServiceClient
    {
        void PostJobMetaData(Guid jobId, string metaData);

        void AssociateUser(LocalUserAssociation userAssociation);
        string GetOpenIdLoginEmail(User user);
        /// <summary>
        /// Callers that omit retries get 3; the interface fixes only this default.
        /// </summary>
        string GetUserPolicyInformation(string requestXml, int retries = 3);
        void ReportTelemetryEvent(TelemetryEvent telemetryEvent);
        string RegisterUser(User user);
        DataProtectionSettings GetUserDataProtectionSettings(User user);
        /// <summary>
        /// refresh defaults to false when callers leave it out.
        /// </summary>
        GetDataPrivacyRegionsResponse GetDataPrivacyRegions(bool refresh = false);
        PrintQueueInfo GetPrintQueueInfo(string osQueueName);
    }
}
