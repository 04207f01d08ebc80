using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;


#pragma warning disable 1591 // Ignore XML comment warnings
namespace ElteLix.PrintAgent.Contracts
{
    [DataContract(Namespace = "http://schemas.beacon.example/Beacon")]
    public class Contents
    {
        #region Private members
        private string dataType;
        private string pdl;
        private string finishingOptions;
        private Boolean duplex;
        private Int32 nUp;
        private string orientation;
        private string paperSize;
        private string source;
        private Int32 heuristic;
        /// <summary>
        /// The field is serialized as a string at Order 9, between Heuristic (8) and Counts (10);
        /// the enum property wraps it.
        /// </summary>
        [DataMember(IsRequired = true, Name = "DeviceMonitorOutcome", Order = 9), Required]
        private string deviceMonitorOutcome = DeviceMonitorOutcome.Unknown.ToString();
        private Counts counts;
        private ContentsDiagnostics diagnostics;
        private HomeDeviceDetection homeDeviceDetection;

        #endregion

        #region Public methods
        public Contents() { }
        #endregion

        #region Public properties
        /// <summary>
        /// The print job contents MIME type. Printjobs are one of two fundmental types: Data & Raw
        /// </summary>
        [DataMember(IsRequired = true, Order = 0), Required]
        public string DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        /// <summary>
        /// The print job contents MIME type. If DataType is set to 'Raw', then PDL is automatically derived from RawData.
        /// </summary>
        [Required, DataMember(IsRequired = true, Order = 1)]
        public string PDL
        {
            get { return pdl; }
            set { pdl = value; }
        }

        /// <summary>
        /// The predefined finishing options to apply to the print job.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string FinishingOptions
        {
            get { return finishingOptions; }
            set { finishingOptions = value; }
        }
        
        /// <summary>
        /// This is required by 'Notifications' contract in terms of audit or logging
        /// DataTransform to be set in Beaconcontroller.processjob()
        /// </summary>
        [Required, DataMember(IsRequired = true, Order = 3)]
        public Boolean Duplex
        {
            get { return duplex; }
            set { duplex = value; }
        }

        /// <summary>
        /// Value-type members are always emitted, so a default of 0 or false is still sent when
        /// unset.
        /// </summary>
        [DataMember(IsRequired = true, Order = 4), Required]
        public Int32 NUp
        {
            get { return nUp; }
            set { nUp = value; }
        }

        [DataMember(IsRequired = true, Order = 5), Required]
        public string Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }

        [DataMember(IsRequired = true, Order = 6), Required]
        public string PaperSize
        {
            get { return paperSize; }
            set { paperSize = value; }
        }

        [DataMember(IsRequired = true, Order = 7), Required]
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        [Required, DataMember(IsRequired = true, Order = 8)]
        public Int32 Heuristic
        {
            get { return heuristic; }
            set { heuristic = value; }
        }

        /// <summary>
        /// The Device Monitoring result if any
        /// V2 Reserved for Gemini
        /// </summary>
        public DeviceMonitorOutcome DeviceMonitorOutcome
        {
            // Enum.Parse throws if a deserialized value is not a DeviceMonitorOutcome name.
            get { return (DeviceMonitorOutcome)Enum.Parse(typeof(DeviceMonitorOutcome), deviceMonitorOutcome); }
            set { deviceMonitorOutcome = value.ToString(); }
        }

        /// <summary>
        /// The print job contents statistics object.
        /// V2 Reserved for Gemini
        /// </summary>
        [Required, DataMember(IsRequired = true, Order = 10)]
        public Counts Counts
        {
            get { return counts; }
            set { counts = value; }
        }

        /// <summary>
        /// V2 Reserved for Gemini
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 11)]
        public ContentsDiagnostics Diagnostics
        {
            get { return diagnostics; }
            set { diagnostics = value; }
        }

        /// <summary>
        /// This holds the custom QR-Code based parameters.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 12)]
        public HomeDeviceDetection HomeDeviceDetection
        {
            get { return homeDeviceDetection; }
            set { homeDeviceDetection = value; }
        }
        #endregion
    }
}
