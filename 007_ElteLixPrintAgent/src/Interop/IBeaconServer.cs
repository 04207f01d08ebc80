using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// Defines the available API for the BeaconServer
    /// </summary>
    [Guid("cccc7fcc-ebfa-474d-b7b3-ddebd36bfe73")]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IBeaconServer
    {
        /// <summary>
        /// Tests whether the server is running.
        /// </summary>
        [Description("Test the server is running")]
        void Ping();

        /// <summary>
        /// Posts a local (server generated) job (to servers like settings print tracker and reporting .
        /// </summary>
        [Description("Post a job to the server")]
        void PostJob(string printJobXml, string logicalPrinterXml);

        /// <summary>
        /// Posts a raw server generated job that is not normalized.
        /// </summary>
        [Description("Post a raw job to the server")]
        void PostRawJob(string printJobXml, string logicalPrinterXml);

        /// <summary>
        /// Gets the server settings in XML.
        /// </summary>
        /// <param name="settingsId">1:BaseSettings, 2:PrintTracker, 3:Normalizer</param>
        /// <returns></returns>
        [Description("Get the settings in XML. Id(1:BaseSettings, 2:PrintTracker, 3:Normalizer)")]
        string GetSettings(int settingsId);

        /// <summary>
        /// Updates the remote settings on the server (if allowed)
        /// </summary>
        [Description("Update the settings on the server")]
        void PutSettings(Contracts.PutSettingsRequest putSettingsRequest);

        /// <summary>
        /// Gets the user policy information (for Policy Service)
        /// </summary>
        [Description("Get Policy")]
        string GetUserPolicyInformation(string requestXml);

        /// <summary>
        /// Reports a telemetry event.
        /// </summary>
        /// <param name="json">The json event.</param>
        [Description("Report telemetry event")]
        void ReportTelemetryEvent(string json);
    }
}
