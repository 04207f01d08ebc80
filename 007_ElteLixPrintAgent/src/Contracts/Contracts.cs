/*
 * Defines the data contracts the print agent exchanges through DataContractSerializer: a print Job
 * with its user, printer, contents and costing parts, printer connection details (Local, Network,
 * NetworkIdentity, Machine), and request and response messages. Job and Local keep enum and time
 * values as strings in private data-member fields and expose typed properties that convert on
 * every read and write. Job's nested-object getters hand back an empty object for a null field,
 * while the other types return fields as stored. Members without an Order are written before
 * ordered ones, so Order values fix the element sequence only within the ordered group.
 */
namespace ElteLix.PrintAgent.Contracts
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.Runtime.Serialization;

	/// <summary>
	/// Every member is optional and left out of the output when null.
	/// </summary>
	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class HomeDeviceDetectionDiagnostics
	{
		[DataMember(EmitDefaultValue = false)]
		public string AdServer { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string[] DnsDomains { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string AdapterString { get; set; }
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public partial class Job
	{
		/// <summary>
		/// Holds the round-trip "o" text of the UTC submission time; the typed SubmittedTime
		/// property is not itself a data member, so this field is what travels on the wire.
		/// </summary>
		[ DataMember(IsRequired = true, Name = "SubmittedTime", Order = 4) ]
		string submittedTime;

		/// <summary>
		/// Stores the enum member name rather than the JobSource value, so the wire carries
		/// readable text such as "Unknown".
		/// </summary>
		[ DataMember(IsRequired = true, Name = "Source", Order = 3) ]
		[ Required ]
		string source = JobSource.Unknown.ToString();

		User user;

		Application application;

		Printer printer;

		Contents contents;

		Costing costing;

		Transaction transaction;

		Guid? reprintIdentifier;

		ModifiedFinishingOptions modifiedFinishingOptions;

		string rawJobMetadata;

		string openIdLoginEmail;

		string policiesViolated;

		Guid? activityCorrelationId;

		/// <summary>
		/// DataContractSerializer does not run constructors or field initializers when
		/// deserializing, so these defaults only apply to jobs built in code; on deserialization
		/// the required SchemaVersion and SubmittedTime elements supply the values.
		/// </summary>
		public Job()
		{
			this.SchemaVersion = "2.0";
			this.SubmittedTime = DateTime.UtcNow;
		}

		/// <summary>
		/// IsRequired makes deserialization throw if the element is absent, while [Required] is a
		/// separate DataAnnotations check that only runs when a validator is invoked.
		/// </summary>
		[DataMember(IsRequired = true, Order = 0)]
		[Required]
		public string SchemaVersion { get; set; }

		[DataMember(IsRequired = true, Order = 1)]
		[Required]
		public string Customer { get; set; }

		/// <summary>
		/// A Guid is never null, so Guid.Empty satisfies the serializer's requirement.
		/// </summary>
		[DataMember(IsRequired = true, Order = 2)]
		public Guid Identifier { get; set; }

		public JobSource Source
		{
			// Enum.Parse accepts a member name or a numeric string and throws for any other text,
			// so a job deserialized with an unknown source name fails on first read of this
			// property, not during deserialization.
			get { return ( JobSource )Enum.Parse( typeof( JobSource ), this.source ); }
			set { this.source = value.ToString(); }
		}

		public DateTime SubmittedTime
		{
			// RoundtripKind keeps the DateTimeKind encoded in the text: a UTC value written with a
			// trailing "Z" parses back as Utc rather than being shifted to local time.
			get { return DateTime.ParseExact( this.submittedTime, "o", null, System.Globalization.DateTimeStyles.RoundtripKind ); }
			set { this.submittedTime = value.ToString( "o" ); }
		}

		[DataMember(EmitDefaultValue = false, Order = 5)]
		public string DocumentName { get; set; }

		[DataMember(IsRequired = true, Order = 6)]
		[Required]
		public User User
		{
			// While the field is null each read returns a fresh User, so changes made to that
			// object are lost; assign through the setter to keep them. The serializer also reads
			// through this getter, so a null field is written as an empty element.
			get { return this.user ?? new User(); }
			set { this.user = value; }
		}

		[DataMember(EmitDefaultValue = false, Order = 7)]
		public Application Application
		{
			// Because this getter never yields null, EmitDefaultValue = false cannot drop the
			// element; an unset Application serializes as an empty one.
			get { return this.application ?? new Application(); }
			set { this.application = value; }
		}

		[DataMember(IsRequired = true, Order = 8)]
		[Required]
		public Printer Printer
		{
			get { return this.printer ?? new Printer(); }
			set { this.printer = value; }
		}

		[DataMember(IsRequired = true, Order = 9)]
		[Required]
		public Contents Contents
		{
			get { return this.contents ?? new Contents(); }
			set { this.contents = value; }
		}

		[DataMember(EmitDefaultValue = false, Order = 10)]
		public Costing Costing
		{
			get { return this.costing ?? new Costing(); }
			set { this.costing = value; }
		}

		[DataMember(EmitDefaultValue = false, Order = 11)]
		public Transaction Transaction
		{
			get { return this.transaction ?? new Transaction(); }
			set { this.transaction = value; }
		}

		/// <summary>
		/// EmitDefaultValue keeps its default of true here, so a null value is still written, as an
		/// explicit nil element.
		/// </summary>
		[DataMember(IsRequired = false, Order = 12)]
		public Guid? ReprintIdentifier
		{
			get { return this.reprintIdentifier; }
			set { this.reprintIdentifier = value; }
		}

		[DataMember(EmitDefaultValue = false, IsRequired = false, Order = 13)]
		public ModifiedFinishingOptions ModifiedFinishingOptions
		{
			get { return this.modifiedFinishingOptions ?? new ModifiedFinishingOptions(); }
			set { this.modifiedFinishingOptions = value; }
		}

		[DataMember(EmitDefaultValue = false, IsRequired = false, Order = 14)]
		public string RawJobMetadata
		{
			get { return this.rawJobMetadata; }
			set { this.rawJobMetadata = value; }
		}

		[DataMember(EmitDefaultValue = false, IsRequired = false, Order = 15)]
		public string OpenIdLoginEmail
		{
			get { return this.openIdLoginEmail; }
			set { this.openIdLoginEmail = value; }
		}

		/// <summary>
		/// Having no Order, this member and ActivityCorrelationId are serialized ahead of all
		/// ordered members, sorted by name.
		/// </summary>
		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public string PoliciesViolated
		{
			get { return this.policiesViolated; }
			set { this.policiesViolated = value; }
		}

		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public Guid? ActivityCorrelationId
		{
			get { return this.activityCorrelationId; }
			set { this.activityCorrelationId = value; }
		}

		/// <summary>
		/// Neither flag carries a DataMember attribute, so both are lost in serialization and read
		/// back as false.
		/// </summary>
		public bool IsFendeNor { get; set; }
		public bool FromSystemUser { get; set; }
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class Local
	{
		string shareName;

		Usb usb;

		/// <summary>
		/// Same pattern as Job.source: the enum name is the wire value and PortType converts it; a
		/// missing element fails deserialization because of IsRequired.
		/// </summary>
		[ DataMember(IsRequired = true, Name = "PortType") ]
		[ Required ]
		string portType;

		public LocalPortType PortType
		{
			// A null field (an object built in code without setting PortType) makes Enum.Parse
			// throw ArgumentNullException.
			get { return ( LocalPortType )Enum.Parse( typeof( LocalPortType ), this.portType ); }
			set { this.portType = value.ToString(); }
		}

		[DataMember(EmitDefaultValue = false)]
		public string ShareName
		{
			get { return this.shareName; }
			set { this.shareName = value; }
		}

		[DataMember(EmitDefaultValue = false)]
		public Usb USB
		{
			get { return this.usb; }
			set { this.usb = value; }
		}
	}

	/// <summary>
	/// Without a Namespace argument this contract uses the default namespace derived from its CLR
	/// namespace, unlike the other types here, so clients must match that namespace.
	/// </summary>
	[DataContract]
	public class LocalUserAssociation
	{
		[DataMember(IsRequired = true)]
		public string UserName { get; set; }

		[DataMember(IsRequired = true)]
		public string DomainName { get; set; }

		[DataMember(IsRequired = true)]
		public string ReportedUserName { get; set; }

		[DataMember(IsRequired = true)]
		public string ReportedDomainName { get; set; }

		/// <summary>
		/// Nullable with EmitDefaultValue left true, so an unknown value is sent as nil rather than
		/// omitted.
		/// </summary>
		[DataMember(IsRequired = false)]
		public bool? IsLocalUser { get; set; }
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class Location
	{
		[DataMember(EmitDefaultValue = false)]
		public string Region { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string Site { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string Building { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string Floor { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string Area { get; set; }
	}

	/// <summary>
	/// Only Name is required; the other identity fields are omitted when null.
	/// </summary>
	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class Machine : ILocalMachine
	{
		string name;

		string hostname;

		string ipAddress;

		string operatingSystem;

		public Machine()
		{
		}

		[ DataMember(IsRequired = true) ]
		[ Required ]
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		[DataMember(EmitDefaultValue = false)]
		public string Hostname
		{
			get { return this.hostname; }
			set { this.hostname = value; }
		}

		[DataMember(EmitDefaultValue = false)]
		public string IPAddress
		{
			get { return this.ipAddress; }
			set { this.ipAddress = value; }
		}

		[DataMember(EmitDefaultValue = false)]
		public string OperatingSystem
		{
			get { return this.operatingSystem; }
			set { this.operatingSystem = value; }
		}
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class ModifiedFinishingOptions
	{
		/// <summary>
		/// Each option is nullable, and the data members keep EmitDefaultValue true, so unset
		/// options are written as nil elements and read back as null.
		/// </summary>
		int? copies;
		bool? duplex;
		bool? mono;

		public ModifiedFinishingOptions()
		{
		}

		[DataMember(IsRequired = false)]
		public int? Copies
		{
			get { return this.copies; }
			set { this.copies = value; }
		}

		[DataMember(IsRequired = false)]
		public bool? Duplex
		{
			get { return this.duplex; }
			set { this.duplex = value; }
		}

		[DataMember(IsRequired = false)]
		public bool? Mono
		{
			get { return this.mono; }
			set { this.mono = value; }
		}
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class Network
	{
		string ipAddress;

		string hostname;

		string shareName;

		Snmp snmp;

		public Network()
		{
		}

		/// <summary>
		/// Unlike NetworkIdentity, this type requires the address for validation and carries no
		/// Order, so its elements are written in alphabetical order.
		/// </summary>
		[DataMember(IsRequired = true)]
		[Required]
		public string IPAddress
		{
			get { return this.ipAddress; }
			set { this.ipAddress = value; }
		}

		[DataMember(EmitDefaultValue = false)]
		public string Hostname
		{
			get { return this.hostname; }
			set { this.hostname = value; }
		}

		[DataMember(EmitDefaultValue = false)]
		public string ShareName
		{
			get { return this.shareName; }
			set { this.shareName = value; }
		}

		[DataMember(EmitDefaultValue = false)]
		public Snmp SNMP
		{
			get { return this.snmp; }
			set { this.snmp = value; }
		}
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class NetworkIdentity
	{
		string ipAddress;

		string hostname;

		Snmp snmp;

		public NetworkIdentity()
		{
		}

		/// <summary>
		/// Required by the serializer but carries no [Required] validation attribute.
		/// </summary>
		[DataMember(IsRequired = true, Order = 0)]
		public string IPAddress
		{
			get { return this.ipAddress; }
			set { this.ipAddress = value; }
		}

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public string Hostname
		{
			get { return this.hostname; }
			set { this.hostname = value; }
		}

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public Snmp SNMP
		{
			get { return this.snmp; }
			set { this.snmp = value; }
		}
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class Printer
	{
		string name;

		string driverName;

		Machine machine;

		Destination destination;

		Diagnostics diagnostics;

		public Printer()
		{
		}

		[DataMember(EmitDefaultValue = false, Order = 0)]
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// Getters here return the stored field directly, so a Printer without Machine or
		/// Destination stays null and is written as nil, which still satisfies IsRequired when
		/// serializing.
		/// </summary>
		[ DataMember(IsRequired = true, Order = 1) ]
		[ Required ]
		public Machine Machine
		{
			get { return this.machine; }
			set { this.machine = value; }
		}

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public string DriverName
		{
			get { return this.driverName; }
			set { this.driverName = value; }
		}

		[DataMember(IsRequired = true, Order = 3)]
		public Destination Destination
		{
			get { return this.destination; }
			set { this.destination = value; }
		}

		[DataMember(EmitDefaultValue = false, Order = 4)]
		public Diagnostics Diagnostics
		{
			get { return this.diagnostics; }
			set { this.diagnostics = value; }
		}
	}


	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class PutSettingsRequest
	{
		/// <summary>
		/// System.Version is written through its own serializable form, not as a dotted string.
		/// </summary>
		Version schemaVersion;

		string userName;

		string password;

		string settings;

		public PutSettingsRequest()
		{
		}

		[DataMember(IsRequired = true)]
		public Version SchemaVersion
		{
			get { return this.schemaVersion; }
			set { this.schemaVersion = value; }
		}

		[DataMember(IsRequired = true)]
		public string UserName
		{
			get { return this.userName; }
			set { this.userName = value; }
		}

		/// <summary>
		/// Carried as plain text inside the message, like every other member here.
		/// </summary>
		[DataMember(IsRequired = true)]
		public string Password
		{
			get { return this.password; }
			set { this.password = value; }
		}

		[DataMember(IsRequired = true)]
		public string Settings
		{
			get { return this.settings; }
			set { this.settings = value; }
		}
	}

	[DataContract(Namespace = "http://www.evritro.com/Beacon")]
	public class ReportAgentResponse
	{
		/// <summary>
		/// Both members are omitted when unset; for a null array no Downloads element is written.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public AgentDownload[] Downloads 
		{ 
			get;
			set;
		}

		[DataMember(EmitDefaultValue = false)]
		public AgentAction Action
		{
			get;
			set;
		}
	}
}
