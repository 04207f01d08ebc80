/*
 * Declares the HTTP contract of the beacon service. WebInvoke maps each method to a verb and to a
 * URI template under printAgentCommunication. Most templates are scoped by customer code, and some
 * also by agent id. Most calls exchange JSON, but job batches, user imports and logs travel as raw
 * streams. Ping is the only call marked with the Anonymous category.
 */
using System.Collections.Generic;
using System.IO;
using ElteLix.PrintAgent.WebHostSlim;
using DestinationType = ElteLix.PrintAgent.Contracts.DestinationType;
using TransactionType = ElteLix.PrintAgent.Contracts.TransactionType;
using ElteLix.PrintAgent.Contracts.AgentSettings;



namespace ElteLix.PrintAgent.Contracts
{
    public static class Namespaces
    {
        public const string Beacon = "http://www.evritro.example/Beacon";
    }

    [ServiceContract]
    public interface IBeaconService
    {
        /// <summary>
        /// Ping has no body and returns nothing; its Anonymous category sets it apart from the
        /// customer-scoped calls.
        /// </summary>
        [WebInvoke(RequestFormat = WebMessageFormat.Json, UriTemplate = "printAgentCommunication/ping", Method = "GET")]
        [System.ComponentModel.Category("Anonymous")]
        void Ping();

        /// <summary>
        /// CheckRegistration and ReportAgent share this template and differ only by verb: GET
        /// returns nothing, while PUT sends an Agent and gets a ReportAgentResponse back.
        /// </summary>
        [WebInvoke(RequestFormat = WebMessageFormat.Json, UriTemplate = "printAgentCommunication/customers/{customerCode}/agents/{agentId}", Method = "GET", ResponseFormat = WebMessageFormat.Json)]
        void CheckRegistration();

        [WebInvoke(RequestFormat = WebMessageFormat.Json, UriTemplate = "printAgentCommunication/customers/{customerCode}/agents/{agentId}", Method = "PUT", ResponseFormat = WebMessageFormat.Json)]
        ReportAgentResponse ReportAgent(Agent agent);

        [WebInvoke(RequestFormat = WebMessageFormat.Json, UriTemplate = "printAgentCommunication/customers/{customerCode}/agents/{agentId}/settings", Method = "GET", ResponseFormat = WebMessageFormat.Json)]
        Settings GetSettings();

        /// <summary>
        /// This template has agents/settings but no agent id, so it is scoped only by customer.
        /// </summary>
        [WebInvoke(RequestFormat = WebMessageFormat.Json, UriTemplate = "printAgentCommunication/customers/{customerCode}/agents/settings/ActiveDirectorySettings", Method = "PUT", ResponseFormat = WebMessageFormat.Json)]
        void PutActiveDirectorySettings(PutSettingsRequest putSettingsRequest);

        [WebInvoke(RequestFormat = WebMessageFormat.Json, UriTemplate = "printAgentCommunication/customers/{customerCode}/jobs", Method = "GET", ResponseFormat = WebMessageFormat.Json)]
        Job[] GetAllJobs();

        [WebInvoke(RequestFormat = WebMessageFormat.Json, UriTemplate = "printAgentCommunication/customers/{customerCode}/jobs", Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void PostJob(Job job);

        /// <summary>
        /// No RequestFormat is set here because the body is read as a raw Stream rather than as
        /// JSON.
        /// </summary>
        [WebInvoke( UriTemplate="printAgentCommunication/customers/{customerCode}/jobs/batch", Method = "POST", ResponseFormat=WebMessageFormat.Json)]
        void PostJobBatch(Stream multipartJobs);

        /// <summary>
        /// filename comes from the query string and the file body from the stream.
        /// </summary>
        [WebInvoke(UriTemplate = "printAgentCommunication/customers/{customerCode}/users/import?filename={filename}", Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void ImportUsers(string filename, Stream stream);

        /// <summary>
        /// filename and correlationId both come from the query string, and the log content comes
        /// from the stream.
        /// </summary>
        [WebInvoke(UriTemplate = "printAgentCommunication/customers/{customerCode}/agents/{agentId}/logs?filename={filename}&correlationId={correlationId}", Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        void StoreLog(string filename, string correlationId, Stream stream);

        /// <summary>
        /// publicApis sits outside the customers path, so this call carries no customer code.
        /// </summary>
        [WebInvoke(RequestFormat = WebMessageFormat.Json, UriTemplate = "printAgentCommunication/publicApis", Method = "GET", ResponseFormat = WebMessageFormat.Json)]
        IList<Api> GetPublicApis();

        [WebInvoke(RequestFormat = WebMessageFormat.Json, UriTemplate = "printAgentCommunication/customers/{customerCode}/SnmpConfigurations", Method = "GET", ResponseFormat = WebMessageFormat.Json)]
        SnmpV3Configurations GetSnmpConfigurations();
    }
}
