using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// The main interface for the Print Agent Interop component (attached to Settings)
    /// </summary>
    [Guid("cccc7fcc-ebfa-474d-b7b3-ddebd36bfe71")]
    [InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IPrintAgentInterop
    {
        /// <summary>
        /// Creates a new Key-Value bag (callable before calling Initialize).
        /// </summary>
        /// <returns></returns>
        [Description("Create a new Key-Value bag (callable before calling Initialize)")]
        IKeyValueBag CreateKeyValueBag();

        /// <summary>
        /// Initializes the PrintAgent interop client with the remote settings.
        /// Returns false if not initialized for any reason.
        /// </summary>
        /// <param name="settings">The settings for use by the Interop Client.</param>
        [Description("Initialize the PrintAgent Interop. Return false if already initialized")]
        bool Initialize(IKeyValueBag settings);

        /// <summary>
        /// Starts the tasks.
        /// </summary>
        [Description("Start Print Agent tasks")]
        void Start();

        /// <summary>
        /// Stops the tasks.
        /// </summary>
        [Description("Stop Print Agent tasks")]
        void Stop();

        /// <summary>
        /// Gets the beacon server interface (for communication).
        /// </summary>
        /// <value>
        /// The beacon server.
        /// </value>
        [Description("Gets the BeaconServer interface (for communication).")]
        IBeaconServer BeaconServer { get; }

        /// <summary>
        /// Gets the policy notification service to notify users of policy violations
        /// </summary>
        /// <value>
        /// The notification service
        /// </value>
        [Description("Gets the IPolicyNotficationService to notify users of policy violations")]
        IPolicyNotificationService NotificationService { get; }

        /// <summary>
        /// Gets the asset management.
        /// </summary>
        /// <value>
        /// The asset management.
        /// </value>
        [Description("Gets the AssetManagement interface (for SNMP collection).")]
        IAssetManagement AssetManagement { get; }

        /// <summary>
        /// Gets the device monitor.
        /// </summary>
        /// <value>
        /// The device monitor.
        /// </value>
        [Description("Gets the DeviceMonitor interface (for monitoring jobs while being printed at a device).")]
        IDeviceMonitor DeviceMonitor { get; }
    }
}
